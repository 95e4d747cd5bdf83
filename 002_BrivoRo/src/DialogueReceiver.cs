/*
 * Lets a timeline wait for dialogue. A DialogueMarker pauses the PlayableDirector and triggers its
 * dialogue, and Update resumes playback once DialogueManager no longer holds that dialogue. An
 * ImogenRestingStateMarker copies its resting values onto the active Imogen.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class DialogueReceiver: MonoBehaviour, INotificationReceiver
{
    [ReadOnly]
    public Dialogue CurrentWaitingDialogue;
    public PlayableDirector Director;
    
    /// <summary>
    /// Null outside play mode, so a DialogueMarker reached while editing neither pauses the
    /// timeline nor triggers dialogue.
    /// </summary>
    private DialogueManager DialogueManager => !Application.isPlaying ? null :  global::DialogueManager.Instance;
    
    private void OnValidate()
    {
        Director = GetComponent<PlayableDirector>();    
    }
    public void OnNotify(Playable origin, INotification notification, object context)
    {
        switch (notification)
        {
            case DialogueMarker m:
                if (!DialogueManager) return;
                
                Director.Pause();
                
                DialogueManager.TriggerDialogue(m.Dialogue);

                CurrentWaitingDialogue = m.Dialogue;
                break;
            case ImogenRestingStateMarker m:
                var imogen = DialogueManager.Imogen;
                if (imogen != null)
                {
                    imogen.RestingEmotion = m.Emotion;
                    imogen.RestingPosition = m.Position;
                    imogen.RestingTabletState = m.TabletState;
                }
                break;

        }
        
    }

    /// <summary>
    /// Checked every frame while waiting. A dialogue that TriggerDialogue skips (already said, or
    /// Imogen absent) is never enqueued, so playback resumes on the next frame.
    /// </summary>
    private void Update()
    {
        if (!CurrentWaitingDialogue) return;
        
        if(!DialogueManager) throw new Exception("Have dialogue without DialogueManager");

        if(DialogueManager.IsDialogueEnqueued(CurrentWaitingDialogue)) return;
        
        Director.Play();
        CurrentWaitingDialogue = null;
    }
}
