/*
 * Timeline marker that holds ambience and music override settings with optional FMOD parameters.
 * Its id comes from the marker's asset name, so markers with the same name share an id.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using FMODUnity;

public class AudioOverrideMarker : Marker, INotification
{
    [Header("Audio")] public TimelineSoundOverrides AmbienceOverride;
    public FmodEventParam AmbianceParameter;
    [Space]
    public TimelineSoundOverrides MusicOverride;
    public EventReference Music;
    public bool UseMusicParam;
    public FmodEventParam MusicParameter;

    public bool PersistOnDeactivation;

    public PropertyName id => (PropertyName)name;
}
