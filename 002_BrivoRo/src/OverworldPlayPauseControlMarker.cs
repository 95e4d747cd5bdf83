/*
 * Timeline notification marker with a fixed id, carrying a play-or-pause flag.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class OverworldPlayPauseControlMarker : Marker, INotification
{
    public PropertyName id => "OverworldPlayPauseControlMarker";
    public bool IsPlay = false;
}
