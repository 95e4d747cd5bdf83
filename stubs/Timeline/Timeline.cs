// Stand-in for Unity's Playables and Timeline, not the real thing: no timeline runs; the host sends a marker's notification.
using UnityEngine.Playables;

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

    public class PlayableDirector : Behaviour
    {
        public PlayState state { get; private set; }

        public void Play() => state = PlayState.Playing;

        public void Pause() => state = PlayState.Paused;

        /// <summary>
        /// The host's side of a timeline passing a marker: tells the receivers on this object, as the timeline would.
        /// </summary>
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
    }
}
