/*
 * Handles timeline markers from the PlayableDirector. An island-load marker loads its island into
 * the overworld, and a play/pause marker plays or pauses it. Both do nothing unless LevelManager
 * is in Overworld mode, and other notifications are ignored.
 */
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class OverworldControlTimelineReceiver : MonoBehaviour, INotificationReceiver
{
    public void OnNotify(Playable origin, INotification notification, object context)
    {
        switch (notification)
        {
            case OverworldIslandLoadMarker islandLoader:
                var overworld = LevelManager.GetOverworld();
                overworld?.LoadIsland(islandLoader.Island);
                break;
            case OverworldPlayPauseControlMarker playPause:
                var overworld2 = LevelManager.GetOverworld();
                if (playPause.IsPlay)
                    overworld2?.Play();
                else
                    overworld2?.Pause();
                break;
        }
    }
}
