/*
 * Plays the opening tutorial: a float-in timeline pauses until the player places the character on
 * a highlighted cell, a soliloquy timeline then wakes it, and the chapter waits for the character
 * to fall into deep water and recover. Timeline progress is gated by
 * WaitForTutorialTimelineActionAsync, which waits for a given marker action, so the awaits must
 * follow the order in which the timeline emits those markers; a marker that fires before the wait
 * subscribes is missed.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class IntroTutorialChapter : TutorialChapter
{
    [DrawScriptField]
    [Header("Float In")]
    [SerializeField]
    private AnimoTimelineReceiver FloatInTimeline;

    [SerializeField]
    private Transform FloatInAnimoHusk;

    [SerializeField]
    private GameObject DragAnimoReminder;

    [Header("Imogen Soliloquy")]
    [SerializeField]
    private AnimoTimelineReceiver SoliloquyTimeline;

    [SerializeField]
    private Imogen Imogen;

    [SerializeField]
    private Transform SoliloquyAnimoHusk;

    [Header("Wait for falling in water")]
    [SerializeField]
    private Dialogue NoticesMovementDialogue;

    [SerializeField]
    private Dialogue FallInWaterDialogue;

    public async Task PlayAsync(CharacterBehaviour introChar)
    {
        Imogen.ForceState0 = true;

        introChar.gameObject.SetActive(false);
        introChar.IsInHuskMode = true;
        introChar.CanBeUnlocked = false;

        FloatInTimeline.gameObject.SetActive(true);
        FloatInTimeline.TimelineDirector.Play();

        await WaitForTutorialTimelineActionAsync(FloatInTimeline, AnimoTimelineActions.Tutorial_WaitForAnimoPlacement);

        // The character starts from the husk's position in the float-in timeline at the moment the
        // placement marker fires.
        var startPosition = IslandLevel.View.WorldToGridPosition(FloatInAnimoHusk.position);

        introChar.Character.TryMoveImmediate(startPosition.XZ);

        introChar.gameObject.SetActive(true);

        var soliloquyPosition = IslandLevel.View.WorldToGridPosition(SoliloquyAnimoHusk.position + Vector3.up * 0.5f);

        if (DragAnimoReminder)
            DragAnimoReminder.SetActive(true);

        var targetPosition = IslandLevel.View.GridToWorldPosition(soliloquyPosition, GroundCoordinateTypes.Raw);
        Tutorial.PositionHighlight.transform.position = targetPosition;

        await Task.Yield();
        await Task.Yield();

        // Only X and Z are compared, so any height on the target column passes; the highlight
        // shows only while the character is off the grid.
        while (!introChar.Character.IsOnGrid || introChar.Character.Position.WithY(0) != soliloquyPosition.WithY(0))
        {
            Tutorial.PositionHighlight.SetActive(!introChar.Character.IsOnGrid);

            // The float-in timeline is paused on every frame of waiting, not just once.
            FloatInTimeline.TimelineDirector.Pause();

            await YieldAndLogPhase("HighlightAndWaitForCharacterPositionAsync");
        }

        Tutorial.PositionHighlight.SetActive(false);

        if (DragAnimoReminder)
            DragAnimoReminder.SetActive(false);

        introChar.gameObject.SetActive(false);
        FloatInTimeline.gameObject.SetActive(false);

        SoliloquyTimeline.gameObject.SetActive(true);
        SoliloquyTimeline.TimelineDirector.Play();

        // These waits must stay in this order; each returns at once if the soliloquy object has
        // been deactivated, as after a timeline skip.
        await WaitForTutorialTimelineActionAsync(SoliloquyTimeline, AnimoTimelineActions.Tutorial_DisableImogenStateForce);

        Imogen.ForceState0 = false;

        await WaitForTutorialTimelineActionAsync(SoliloquyTimeline, AnimoTimelineActions.Tutorial_ActivateAnimo);

        introChar.gameObject.SetActive(true);
        introChar.IsInHuskMode = false;

        await WaitForTutorialTimelineActionAsync(SoliloquyTimeline, AnimoTimelineActions.DeactivateTimeline);

        await TriggerAndWaitForDialogueEndAsync(NoticesMovementDialogue);

        await WaitForFallInWaterAsync(introChar);
    }

    public async Task WaitForFallInWaterAsync(CharacterBehaviour introChar)
    {
        while (true)
        {
            if (introChar.Character.IsInDeepWater)
            {
                DialogueManager.TriggerDialogue(FallInWaterDialogue, false);
                break;
            }

            // Leaving the grid without reaching deep water ends the first wait without the
            // dialogue.
            if (!introChar.Character.IsOnGrid)
                break;

            await YieldAndLogPhase("WaitForFallInWater");
        }

        // Returns only once any dialogue has finished and the character is back on the grid and
        // out of deep water.
        while (DialogueManager.IsTalking || !introChar.Character.IsOnGrid || introChar.Character.IsInDeepWater)
        {
            await YieldAndLogPhase("WaitForOutOfWater");
        }
    }

    private async Task WaitForTutorialTimelineActionAsync(AnimoTimelineReceiver repeater, AnimoTimelineActions action)
    {
        PlayableDirector director = repeater.TimelineDirector;
        // An inactive director cannot emit markers, so the wait is skipped.
        if (!director.gameObject.activeInHierarchy)
            return;

        var didHit = false;

        void DidHitTimelineAction(Playable origin, INotification notification, object context)
        {
            if (notification is not AnimoMarker marker)
                return;

            if (marker.Action != action)
                return;

            didHit = true;
        }

        repeater.TimelineNotified += DidHitTimelineAction;

        while (!didHit)
        {
            // Skipping deactivates the director, which makes every later wait on the same timeline
            // return immediately.
            if (CheatCodes.SkippedTimeline)
            {
                director.gameObject.SetActive(false);
                break;
            }

            await YieldAndLogPhase("WaitForTimelineAction");
        }

        // Unsubscribing on both exits keeps this local handler from firing during later waits.
        repeater.TimelineNotified -= DidHitTimelineAction;
    }
}
