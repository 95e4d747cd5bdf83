/*
 * One line of dialogue: its text, Imogen's emotion, position and tablet state with IsLasting
 * flags, a talking flag, and the action run when it starts.
 */
using System;
using I2.Loc;
using UnityEngine;

[Serializable]
public class DialoguePhrase
{
   public int Id;
   public ImogenEmotions Emotion;
   public ImogenPositions Position;
   public ImogenTabletStates TabletState;
   public PhraseActions Action;
   public LocalizedString LocalizedText;

   public bool IsLastingEmotion = true;
   public bool IsLastingPosition = true;
   public bool IsLastingTabletState = true;

   [TextArea(2, 4)]
   public string Text = "";

   [Space]
   public bool IsTalking = true;
}
