/*
 * Timeline marker that names an FMOD event to play once; its id comes from the asset name.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using FMODUnity;

public class AudioOneShotMarker : Marker, INotification
{
    public EventReference Event;

    public PropertyName id => (PropertyName)name;
}
