/*
 * Plays a timeline cutscene while the saved story state equals its StoryState and it has not been
 * marked watched. Every frame, Update reactivates the timeline and disables all UI for as long as
 * those conditions hold, and records itself in a shared static slot that IsInCinematic reads. When
 * the timeline sends a deactivate or go-to-credits marker, the cinematic is recorded as watched,
 * the timeline is hidden and the UI is reset. Going to credits also leaves for the credits screen.
 * Being watched makes the play condition false from then on.
 */
using UnityEngine;

public class Cinematic : MonoBehaviour
{
    public string CinematicId;
    public bool HasBeenWatched => CommonSaveData.HasCinematicBeenWatched(CinematicId);

    [SerializeField] private AnimoTimelineReceiver Timeline;
    [Header("Conditions")]

    public StoryState StoryState;

    private void Awake()
    {
        Timeline.TimelineNotified += OnTimelineNotified;
    }

    private void OnTimelineNotified(global::UnityEngine.Playables.Playable origin, AnimoMarker notification, object context)
    {
        if (notification.Action == AnimoTimelineActions.DeactivateTimeline)
        {
            CommonSaveData.SetCinematicWatched(CinematicId, true);
            Timeline.gameObject.SetActive(false);
            UIState.Instance.ResetState();
        }
        else if (notification.Action == AnimoTimelineActions.GoToCredits)
        {
            CommonSaveData.SetCinematicWatched(CinematicId, true);
            Timeline.gameObject.SetActive(false);
            UIState.Instance.ResetState();
            LevelEditor.GoToCredits();
        }
    }

    /// <summary>
    /// Shared by all instances. If several cinematics qualify in the same frame, the last one whose
    /// Update runs holds the slot.
    /// </summary>
    private static Cinematic _CurrentCinematic;
    public static bool IsInCinematic => _CurrentCinematic != null && _CurrentCinematic.Timeline.isActiveAndEnabled;

    private void Update()
    {
        // Rechecked every frame rather than once. After the watched flag is saved this stays
        // false, so the timeline is not turned back on.
        var shouldPlay = CommonSaveData.GetCurrentStoryState() == StoryState && !HasBeenWatched;

        if (shouldPlay && _CurrentCinematic != this)
            _CurrentCinematic = this;

        if (!shouldPlay && _CurrentCinematic == this)
            _CurrentCinematic = null;

        if (shouldPlay)
        {
            Timeline.gameObject.SetActive(true);
            UIState.Instance.DisableAll();
        }
    }
}
