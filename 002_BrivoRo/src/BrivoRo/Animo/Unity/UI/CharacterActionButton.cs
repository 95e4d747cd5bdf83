/*
 * Button representing one character action. It supplies a fixed tooltip label for each action, and
 * its click handler does nothing.
 */
using System;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Unity.UI
{
    public class CharacterActionButton : AnimoButtonElement
    {
        public CharacterObject.Actions Action;

        /// <summary>
        /// An action value not listed here throws when the tooltip is read.
        /// </summary>
        public override string ToolTip => Action switch
        {
            CharacterObject.Actions.Talk => "Talk",
            CharacterObject.Actions.MoveForward => "Move Forward",
            CharacterObject.Actions.TurnRight => "Turn Right",
            CharacterObject.Actions.TurnLeft => "Turn Left",
            CharacterObject.Actions.TurnAround => "Turn Around",
            CharacterObject.Actions.Grab => "Grab",
            CharacterObject.Actions.Use => "Use",
            _ => throw new ArgumentOutOfRangeException()
        };

        protected override void OnButtonClick()
        {
        }
    }
}
