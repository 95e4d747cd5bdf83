/*
 * Drives the world map screen. Each frame it pushes the hint-bubble state and the shown story
 * state's animation id to the animators. Then, unless a dialogue box is showing or the mouse is
 * over UI, it raycasts from the pointer to find the hint collider or an unlocked island diorama.
 * Releasing the pointer on the hint plays a hint; on a diorama it schedules DoSwitch to open that
 * island after PostClickDelaySecs. Open may keep the previous story state shown until the enter
 * dialogue reveals the current one.
 */
using System.Threading.Tasks;
using BrivoRo.Animo.Unity.UI;
using BrivoRo.Animo.Tools;
using UnityEngine;
using UnityEngine.InputSystem;

public class WorldMap : MonoBehaviour
{
    [Header("References")]
    public Transform CameraPivotTarget;
    public Camera RaycastCamera;
    public Animator MapAnimator;
    public Collider HintCollider;

    [Header("Settings")] 
    public LayerMask RaycastLayer;
    public float PostClickDelaySecs;
    /// <summary>
    /// Set from StoryState.AnimationId, or to -1 when no story state is held.
    /// </summary>
    [AnimatorParameter("MapAnimator")] public int Anim_StoryState;
    
    [Header("Hint Bubble Animator")] 
    public Animator HintBubbleAnimator;
    [AnimatorParameter("HintBubbleAnimator")] public int Anim_HintBubbleState;
    [AnimatorParameter("HintBubbleAnimator")] public int Anim_HintHovered;

    [Header("State")]
    public bool HasTriggeredHint;
    [ReadOnly]
    public IslandDiorama HoveredDiorama;
    [ReadOnly]
    public IslandDiorama ClickedDiorama;
    [ReadOnly]
    public IslandAsset HintedIsland;

    [ReadOnly]
    [SerializeField] public StoryState StoryState;
   
    /// <summary>
    /// Unity calls Reset when the component is added or reset in the inspector, giving the default
    /// raycast layer.
    /// </summary>
    void Reset() => RaycastLayer = UnityEngine.LayerMask.GetMask("WorldMap");

    void Update()
    {
        {
            HintDialogueStates hintState = GetHintState();
            HintBubbleAnimator.TrySetInteger(Anim_HintBubbleState,(int) hintState);
        }
        MapAnimator.TrySetInteger(Anim_StoryState, StoryState?.AnimationId ?? -1 );
        
        var animoUI = AnimoUI.Instance;
        // While either dialogue box shows, the animators still update but hover and clicks are
        // ignored, and HoveredDiorama keeps its last value.
        if (animoUI && (animoUI.DialogueBox.IsShowing || animoUI.SecondaryDialogueBox.IsShowing))
        {
            return;
        }

        // Don't intercept mouse if the mouse is now being used on an UI element
        ref var mouseCast = ref LevelEditor.Instance.Raycaster.GetMouseRaycast();
        if (mouseCast.DidHitUI)
            return;
        
        var pointer = Pointer.current;
        Vector2 mousePos = pointer.position.ReadValue();
        Ray ray = RaycastCamera.ScreenPointToRay(mousePos);

        bool didHit = Physics.Raycast(ray, out var hit, float.PositiveInfinity, RaycastLayer);
        // A click is the press being released this frame, not the press itself.
        bool clicked = pointer.press.wasReleasedThisFrame;
        {
            // Hover is recomputed from scratch on each frame that reaches here.
            HoveredDiorama = null;
            bool didHitHintCollider = false;
            if (didHit)
            {
                if (hit.collider == HintCollider)
                {
                    didHitHintCollider = true;
                    if (clicked) TriggerHint();
                }
                else
                {
                    var diorama = hit.transform.GetComponent<IslandDiorama>();
                    // Islands whose unlock story state is not met are neither hovered nor
                    // clickable.
                    if (diorama.Island && diorama.Island.UnlockStoryState.IsMet())
                    {
                        HoveredDiorama = diorama;
                        if (clicked && diorama) OnDioramaClick(diorama);
                    }
                }
            }

            HintBubbleAnimator.TrySetBool(Anim_HintHovered, didHitHintCollider);
        }
    }

    private void OnDioramaClick(IslandDiorama diorama)
    {
        // A click while a switch is already scheduled is ignored, so only one switch runs.
        if (ClickedDiorama) return;

        // An island with UsableInDemo false shows the demo-mode popup instead of switching,
        // whether or not demo mode is on.
        if (diorama && diorama.Island && diorama.Island.UsableInDemo)
        {
            ClickedDiorama = diorama;
            ClickedDiorama.OnClicked();

            Analytics.DioramaClicked(ClickedDiorama.Island.SaveId);
           
            // ClickedDiorama stays set until DoSwitch clears it, blocking further clicks in the
            // meantime.
            Invoke(nameof(DoSwitch), PostClickDelaySecs);
        }
        else
        {
            AnimoUI.Instance.ShowDemoModePopup();
        }
    }

    /// <summary>
    /// A pending go-to-main-island dialogue takes priority over ordinary hints; otherwise one
    /// current hint is picked. HasTriggeredHint is set first, so the bubble turns off even when no
    /// hint is found.
    /// </summary>
    void TriggerHint()
    {
        HasTriggeredHint = true;
        var state = CommonSaveData.GetCurrentStoryState();
        if (state == null) return;
        
        if (state.GoToMainIslandDialogue)
        {
            DialogueManager.Instance.TriggerDialogue(state.GoToMainIslandDialogue, true);
            HintedIsland = PrefabLibrary.Instance.MainIsland;
            return;
        }

        {
            // The using declaration returns the pooled list when the block ends.
            using var _ = PooledList<HintDialogues>.Acquire(out var hintList);
            state.GetCurrentHintDialogues(hintList);
            var randomHint = hintList.Pick();

            // No hint is picked when the state has no current hints; then nothing is said and
            // HintedIsland stays as it was.
            if (randomHint != null)
            {
                var hint = randomHint.Value;
                HintedIsland = hint.TargetIsland;
                DialogueManager.Instance.TriggerDialogue(hint.Dialogue, true);
            }
        }
    }

    public void DoSwitch()
    {
        // Expects a scheduled click; clearing ClickedDiorama afterwards allows clicks again.
        var island = ClickedDiorama.Island;
        LevelManager.Instance.OpenOverworld(island);
        ClickedDiorama = null;
        HoveredDiorama = null;
    }

    public void Open()
    {
        HintedIsland = null;
        HasTriggeredHint = false;
        var currentState = CommonSaveData.GetCurrentStoryState();
        var enterDialogue = currentState ? currentState.WorldMapEnterDialogue : null;
        // A new, unsaid enter dialogue first shows the previous story state, and
        // TriggerEnterDialogue switches to the current one later.
        if (enterDialogue != null && !enterDialogue.HasBeenSaid)
        {
            StoryState = CommonSaveData.GetPreviousStoryState();
            TriggerEnterDialogue(enterDialogue);
        }
        else
        {
            UpdateStoryState();
        }
    }

    void UpdateStoryState() => StoryState = CommonSaveData.GetCurrentStoryState();

    /// <summary>
    /// Runs as async void after Open, polling once per Task.Yield. It waits until the reveal action
    /// leaves the queue, or, if none was queued, until the enter dialogue does, then shows the
    /// current story state. HasTriggeredHint keeps the hint bubble off meanwhile.
    /// </summary>
    public async void TriggerEnterDialogue(Dialogue enterDialogue)
    {
        HasTriggeredHint = true;
        
        var dialogueManager = DialogueManager.Instance;
        dialogueManager.TriggerDialogue(enterDialogue, false);
        
        // Checked right after triggering; if the reveal action is queued, the state switches as
        // soon as it is no longer enqueued rather than at the dialogue's end.
        var waitForAction = dialogueManager.IsActionEnqueued(PhraseActions.WorldMap_RevealStoryState);
        if (waitForAction)
        {
            while (dialogueManager.IsActionEnqueued(PhraseActions.WorldMap_RevealStoryState))
                await Task.Yield();
            UpdateStoryState();
        }
        else
        {
            while (dialogueManager.IsDialogueEnqueued(enterDialogue))
                await Task.Yield();
            UpdateStoryState();
        }
    }

    public void Close()
    {
        HoveredDiorama = null;
        HintedIsland = null;
        HasTriggeredHint = false;
    }

    /// <summary>
    /// Priority order: a triggered hint or no story state gives Off, then a pending main-island
    /// dialogue gives PendingCinematic, then any current hint gives Hint, else Off. For example, a
    /// state with GoToMainIslandDialogue set and two hints gives PendingCinematic.
    /// </summary>
    public HintDialogueStates GetHintState()
    {
        if (HasTriggeredHint)
            return HintDialogueStates.Off;
        
        var state = CommonSaveData.GetCurrentStoryState();
        if (state == null)
            return HintDialogueStates.Off;
        
        if (state.GoToMainIslandDialogue)
            return HintDialogueStates.PendingCinematic;
        
        // Passing null only counts the hints without building a list.
        int numHints = state.GetCurrentHintDialogues(null);
        if (numHints > 0)
            return HintDialogueStates.Hint;

        return HintDialogueStates.Off;
    }
}
