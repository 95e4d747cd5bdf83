/*
 * Timeline notification marker keyed by its island's SaveId, empty if no island.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class OverworldIslandLoadMarker : Marker, INotification
{
    public PropertyName id => Island ? Island.SaveId : string.Empty;
    public IslandAsset Island = null;
}
