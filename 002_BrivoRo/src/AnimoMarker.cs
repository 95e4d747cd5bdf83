/*
 * Timeline marker that carries one AnimoTimelineActions value, which a receiver acts on.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class AnimoMarker : Marker, INotification
{
    public AnimoTimelineActions Action;
    public PropertyName id { get; private set; }

    /// <summary>
    /// The id joins a fixed prefix with the action's name, so markers with the same action get
    /// equal ids.
    /// </summary>
    private void Awake() => id = new PropertyName("AnimoMarker" + Action.ToString());
}
