/*
 * Timeline marker sent as a notification that carries an emotion, tablet state and position under
 * the id StateMarker.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class ImogenRestingStateMarker : Marker, INotification
{
    public ImogenEmotions Emotion;
    public ImogenTabletStates TabletState;
    public ImogenPositions Position;
    public PropertyName id { get; } = "StateMarker";
}
