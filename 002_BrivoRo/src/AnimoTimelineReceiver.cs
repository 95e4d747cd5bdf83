/*
 * Receives timeline notifications on a PlayableDirector's object and handles only AnimoMarker
 * ones. Each marker first gets a built-in reaction, such as deactivating this object or going to
 * the title, and then the marker goes to TimelineNotified subscribers.
 */
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class AnimoTimelineReceiver : MonoBehaviour, INotificationReceiver
{
    public PlayableDirector TimelineDirector;

    public delegate void TimelineNotificationListener(Playable origin, AnimoMarker notification, object context);
    public event TimelineNotificationListener TimelineNotified;

    /// <summary>
    /// Fetching the director here keeps the field filled in the editor, and Awake fetches it again
    /// at runtime.
    /// </summary>
    private void OnValidate() => TimelineDirector = GetComponent<PlayableDirector>();

    private void Awake() => TimelineDirector = GetComponent<PlayableDirector>();

    public void OnNotify(Playable origin, INotification notification, object context)
    {
        if (notification is not AnimoMarker am)
            return;

        // The built-in action runs before subscribers are told, so after DeactivateTimeline they
        // are notified while the object is already inactive.
        ResolveAction(am);

        TimelineNotified?.Invoke(origin, am, context);
    }

    private void ResolveAction(AnimoMarker am)
    {
        // Actions with no case here, and the Tutorial cases, do nothing in this method, so only
        // event subscribers react to them.
        switch (am.Action)
        {
            case AnimoTimelineActions.DeactivateTimeline:
                gameObject.SetActive(false);
                break;
            case AnimoTimelineActions.GoToTitle:
                LevelEditor.GoToTitle();
                break;
            case AnimoTimelineActions.None:
                break;
            case AnimoTimelineActions.Tutorial_WaitForAnimoPlacement:
                break;
            case AnimoTimelineActions.Tutorial_ActivateAnimo:
                break;
        }
    }

}
