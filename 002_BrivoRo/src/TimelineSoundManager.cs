/*
 * Routes timeline markers to the AudioManager: an override marker replaces the active audio
 * override, and a one-shot marker plays its event once with this component as the source. The
 * active override is cancelled when the component is disabled, or when the director is gone or
 * inactive, unless the marker is set to persist.
 */
using UnityEngine;
using UnityEngine.Playables;

[RequireComponent(typeof(PlayableDirector))]
public class TimelineSoundManager : MonoBehaviour, INotificationReceiver
{
    public PlayableDirector TimelineDirector;

    void OnValidate() => TimelineDirector = GetComponent<PlayableDirector>();
    void Awake() => TimelineDirector = GetComponent<PlayableDirector>();

    public AudioOverrideMarker CurrentOverride { get; set; }
    public void OnNotify(Playable origin, INotification notification, object context)
    {
        // Any other notification from the timeline is ignored.
        if (notification is not AudioOverrideMarker and not AudioOneShotMarker) return;
        if (notification is AudioOverrideMarker tm)
        {
            // A marker different from the current override cancels that override before being set.
            if (CurrentOverride != tm)
                AudioManager.CancelOverride(CurrentOverride);
            AudioManager.SetOverride(tm);
            CurrentOverride = tm;
            return;
        }
        var m = (AudioOneShotMarker)notification;
        AudioManager.PlaySound(m.Event, this);
    }

    public void Update()
    {
        // Polled every frame because the director can be deactivated while this component keeps
        // running; Unity's object test also catches a destroyed director.
        if (CurrentOverride != null && CurrentOverride.PersistOnDeactivation == false && (!TimelineDirector || !TimelineDirector.isActiveAndEnabled))
        {
            AudioManager.CancelOverride(CurrentOverride);
            CurrentOverride = null;
        }
    }

    void OnDisable()
    {
        if (CurrentOverride != null && CurrentOverride.PersistOnDeactivation == false) 
        {
            AudioManager.CancelOverride(CurrentOverride);
            CurrentOverride = null;
        }
    }
}
