/*
 * Plays the FMOD event at index eventNum of Events, either attached to this object so it follows
 * it, or once at the object's current position.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationAudioTrigger : MonoBehaviour
{
    public bool AttachToObject;
    public List<FMODUnity.EventReference> Events;

    public void TriggerEvent(int eventNum)
    {
        if (AttachToObject)
            AudioManager.PlaySound(Events[eventNum], this);
        else
            AudioManager.PlaySound(Events[eventNum], transform.position);
    }
}
