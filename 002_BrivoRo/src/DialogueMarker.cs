/*
 * Timeline marker carrying a Dialogue; its id is the dialogue's asset name, or empty when unset.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class DialogueMarker : Marker, INotification
{
    public Dialogue Dialogue;

    public PropertyName id => Dialogue ? Dialogue.DialogueId : string.Empty;
}
