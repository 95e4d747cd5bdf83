// Stand-in for Unity's Playables and Timeline, not the real thing: a director plays while its object is active
// (as play-on-awake does), its time goes on with the frames while playing, and each marker of its timeline
// notifies the receivers on its object once when its time is passed; clips and tracks are not played.
using System.Collections.Generic;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public struct Playable
    {
    }

    public interface INotification
    {
        PropertyName id { get; }
    }

    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }

    public enum PlayState
    {
        Paused,
        Playing,
    }

    public abstract class PlayableAsset : ScriptableObject
    {
    }

    /// <summary>A MonoBehaviour here (a Behaviour in the engine), so the frame loop updates it.</summary>
    public class PlayableDirector : MonoBehaviour
    {
        public PlayableAsset playableAsset { get; set; }
        public double time { get; set; }
        public PlayState state { get; private set; }

        public void Play() => state = PlayState.Playing;

        public void Pause() => state = PlayState.Paused;

        private void OnEnable() => Play();

        /// <summary>Stopped with its object, as the engine does: it plays again from the start when reactivated.</summary>
        private void OnDisable() => (state, time) = (PlayState.Paused, 0);

        private void Update()
        {
            if (state != PlayState.Playing)
            {
                return;
            }
            var from = time;
            time += Time.deltaTime;
            if (playableAsset is not TimelineAsset timeline)
            {
                return;
            }
            foreach (var marker in timeline.markers)
            {
                if (marker.time >= from && marker.time < time && marker is INotification notification)
                {
                    Notify(notification);
                }
            }
        }

        /// <summary>A marker passed: tells the receivers on this object, as the timeline does.</summary>
        public void Notify(INotification notification, object context = null)
        {
            foreach (var receiver in GetComponentsInChildren<INotificationReceiver>(true))
            {
                if (((Component)receiver).gameObject == gameObject)
                    receiver.OnNotify(default, notification, context);
            }
        }
    }
}

namespace UnityEngine.Timeline
{
    public abstract class Marker : ScriptableObject
    {
        public double time { get; set; }
    }

    /// <summary>A timeline; its markers (in the engine, on its marker track) are inline in the data, in time order.</summary>
    public class TimelineAsset : PlayableAsset
    {
        public List<Marker> markers = new List<Marker>();
    }
}
