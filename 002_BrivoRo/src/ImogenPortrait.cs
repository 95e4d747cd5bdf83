/*
 * Shows or hides a character portrait and its hint bubble based on game mode, dialogue and the
 * open panel. Each frame, Update pushes hover and hint state into the animator, works out whether
 * the portrait shows, and turns the photobooth object on or off to match. It also clears
 * HasTriggeredHint when showing starts. GetHintState reads the photobooth's active flag before
 * Update sets it, so it sees the previous frame's value. OnHintClick, reached through the hint
 * bubble, sets HasTriggeredHint so the hint state stays Off until the portrait hides and shows
 * again.
 */
using System;
using UnityEngine;


using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;

public class ImogenPortrait : AnimoUIElement
{
    public Animator Animator = null;

    [AnimatorParameter]
    public int Anim_PortraitState = 0;

    [AnimatorParameter]
    public int Anim_HintState = 0;

    [AnimatorParameter]
    public int Anim_HintIsHovered = 0;

    public ImogenPhotobooth Photobooth = null;
    public HintBubble HintBubble = null;

    /// <summary>
    /// Showing state from the previous frame, used to detect the moment the portrait goes from
    /// hidden to showing.
    /// </summary>
    bool _wasShowing = false;

    public bool HasTriggeredHint = false;

    void Update()
    {
        Animator.TrySetBool(Anim_HintIsHovered, HintBubble.IsHovered);
        Animator.TrySetInteger(Anim_HintState, (int)GetHintState());

        var currentIsland = LevelManager.Overworld.CurrentIslandAsset;
        // In the overworld the portrait can show only away from the main and tutorial islands; any
        // mode not listed throws.
        var canShow = LevelManager.Mode switch
        {
            LevelManagerModes.Overworld => currentIsland != PrefabLibrary.Instance.MainIsland && currentIsland != PrefabLibrary.Instance.TutorialIsland,
            LevelManagerModes.TrainingCloud => true,
            LevelManagerModes.WorldMap => false,
            LevelManagerModes.MultiCloud => true,
            _ => throw new ArgumentOutOfRangeException()
        };

        var dialogueActive = DialogueManager.Instance && DialogueManager.Instance.CurrentDialogue != null;

        var hasPuzzleNotification = false;

        // && binds tighter than ||, so an open Info panel shows the portrait regardless of mode or
        // dialogue. Example: WorldMap mode with no dialogue but Info current gives true.
        var actualShowingState = !hasPuzzleNotification && canShow && dialogueActive || AnimoUI.CurrentPanel == Panels.Info;
        
        Animator.TrySetInteger(Anim_PortraitState, actualShowingState ? 1 : 0);
        Photobooth.gameObject.SetActive(actualShowingState);
        
        // On the frame the portrait starts showing, a hint may be offered again.
        if (!_wasShowing && actualShowingState)
            HasTriggeredHint = false;

        _wasShowing = actualShowingState;
    }

    /// <summary>
    /// Checks run in order and the first match wins. A pending main-island dialogue outranks
    /// ordinary hints, which need a count above zero.
    /// </summary>
    public HintDialogueStates GetHintState()
    {
        if (AnimoUI.CurrentPanel == Panels.None)
            return HintDialogueStates.Off;

        if (DialogueManager.Instance.CurrentDialogue)
            return HintDialogueStates.Off;

        if (!Photobooth.gameObject.activeSelf)
            return HintDialogueStates.Off;

        if (HasTriggeredHint)
            return HintDialogueStates.Off;

        var storyState = CommonSaveData.GetCurrentStoryState();
        if (storyState == null)
            return HintDialogueStates.Off;

        if (storyState.GoToMainIslandDialogue)
            return HintDialogueStates.PendingCinematic;

        var hintDialogueCount = storyState.GetCurrentHintDialogues();
        if (hintDialogueCount > 0)
            return HintDialogueStates.Hint;

        return HintDialogueStates.Off;
    }

    public void OnHintClick()
    {
        // Set before the story-state check, so the hint turns Off even when no story state exists.
        HasTriggeredHint = true;

        var storyState = CommonSaveData.GetCurrentStoryState();
        if (storyState == null)
            return;

        if (storyState.GoToMainIslandDialogue)
        {
            DialogueManager.Instance.TriggerDialogue(storyState.GoToMainIslandDialogue);
            AnimoUI.InfoPanel.HighlightIsland(PrefabLibrary.Instance.MainIsland);
        }
        else
        {
            // The pooled list is returned when the using scope ends. Pick chooses from the
            // collected dialogues, and a null result triggers nothing.
            using var _ = PooledList<HintDialogues>.Acquire(out var possibleDialogues);
            storyState.GetCurrentHintDialogues(possibleDialogues);
            var pickedDialogue = possibleDialogues.Pick();
            if (pickedDialogue != null)
            {
                AnimoUI.InfoPanel.HighlightIsland(pickedDialogue.Value.TargetIsland);
                DialogueManager.Instance.TriggerDialogue(pickedDialogue.Value.Dialogue);
            }
        }
    }
}
