/*
 * Drives the Animator and click collider of a bubble that follows a quest's character, or its
 * marker when that slot is empty. Each LateUpdate hides the bubble (state 0) when outside the
 * overworld, when the quest is missing or locked, when a foreign animo stands on the marker, when
 * nothing is tracked, or while an animo unlocks. Otherwise it pushes the quest's result, state and
 * progress to the Animator and copies the tracked object's pose. SetTarget binds the quest and
 * marker index, and OnCompleteAnimationComplete ends the terminal animation.
 */
using UnityEngine;
using UnityEngine.Serialization;
using BrivoRo.Animo.Unity.UI;

public class QuestBubble : Bubble
{
    public SpriteRenderer QuestSprite = null;

    /// <summary>
    /// This is passed as the damp time when progress is set, so the shown progress eases rather
    /// than jumps.
    /// </summary>
    [SerializeField] private float Anim_ProgressDampTime = 0.1f;

    [Header("Animation")]
    [AnimatorParameter]
    public int Anim_Progress;

    [AnimatorParameter]
    public int Anim_States;

    [AnimatorParameter]
    public int Anim_IsAlreadyCompleted;

    [AnimatorParameter]
    public int Anim_IsExpanded;

    [AnimatorParameter]
    public int Anim_IsPlayingCompleteAnimation;

    [AnimatorParameter]
    public int Anim_QuestResult;

    [AnimatorParameter]
    public int Anim_QuestNumber;

    [AnimatorParameter]
    public int Anim_IsKeyQuest;

    /// <summary>
    /// Keeps values serialized under the previous field name.
    /// </summary>
    [FormerlySerializedAs("Anim_NeedsIslandReset")]
    [AnimatorParameter]
    public int Anim_OnNeedsIslandReset;
    
    
    public QuestBehaviour QuestBehaviour;
    /// <summary>
    /// Index into the quest's Characters and Markers lists.
    /// </summary>
    public int MarkerIndex;

    private GridObjectBehaviour _trackedObject = null;
    
    /// <summary>
    /// Set when the quest result first leaves None. It is cleared by a Reset result or by
    /// OnCompleteAnimationComplete.
    /// </summary>
    [ReadOnly, SerializeField]
    bool IsPlayingTerminalAnimation = false;

    /// <summary>
    /// The previous frame's terminated flag, so the terminal animation starts only on the change
    /// and not every frame.
    /// </summary>
    bool _wasQuestTerminated = false;

    int _lastNeedResetFrame;

    public void LateUpdate()
    {
        // Only a bubble that shows (a state other than 0) takes the pointer.
        var shape = GetComponent<Collider>();
        // Each early return below leaves the collider off. It is turned back on further down only
        // for a state other than Locked.
        shape.enabled = false;
        if (!LevelManager.IsInOverworld() || QuestBehaviour == null || !QuestBehaviour.QuestAsset.IsUnlocked){ 
            Animator.TrySetInteger(Anim_States, 0);
            Animator.TrySetBool(Anim_IsExpanded, false);
            return;
        }

        if (QuestBehaviour.Result == QuestResults.Reset) {
            IsPlayingTerminalAnimation = false;
        }

        if (!_wasQuestTerminated && QuestBehaviour.Result != QuestResults.None) {
            IsPlayingTerminalAnimation = true;
        }
        _wasQuestTerminated = QuestBehaviour.Result != QuestResults.None;

        // While the terminal animation plays, the bubble keeps following the object it already
        // tracked, because Complete clears the quest's characters.
        if (!IsPlayingTerminalAnimation) {
            _trackedObject = QuestBehaviour.GetCharacterAtMarkerIndex(MarkerIndex);
            if (_trackedObject == null)
                _trackedObject = QuestBehaviour.GetMarkerBehaviour(MarkerIndex);
        }
        
        // NeedsIslandResetFrame holds the frame it was set on. Comparing it with the last value
        // seen fires the trigger once for each new value.
        if (QuestBehaviour.NeedsIslandResetFrame is not null && QuestBehaviour.NeedsIslandResetFrame != _lastNeedResetFrame) {
            _lastNeedResetFrame = QuestBehaviour.NeedsIslandResetFrame.Value;
            Animator.TrySetTrigger(Anim_OnNeedsIslandReset);
        }
        
        //hide our bubble when there is an animo on top of our quest marker
        if (_trackedObject is QuestMarkerBehaviour questMarker && questMarker.Level != null){
            var charGridObjAtMarkerPos = questMarker.Level.Grid.GetObjectAt<BrivoRo.Animo.Objects.Character.CharacterObject>(questMarker.GridObject.Cell);
            var charBehaviourAtMarkerPos = questMarker.Level.Controller.GetObjectBehaviour(charGridObjAtMarkerPos, false) as CharacterBehaviour;
            
            // Hides the bubble when the marker's cell holds a character that is not one of this
            // quest's characters.
            if (charBehaviourAtMarkerPos != null && !(questMarker.QuestBehaviour?.Characters.Contains(charBehaviourAtMarkerPos) ?? false) ){
                Animator.TrySetInteger(Anim_States, 0);
                Animator.TrySetBool(Anim_IsExpanded, false);
                return;
            }
        }
        
        var isUnlocking = LevelEditor.Instance?.IsUnlockingAnimo ?? false;
        if (_trackedObject == null || isUnlocking ) {
            Animator.TrySetInteger(Anim_States, 0);
            Animator.TrySetBool(Anim_IsExpanded, false);
            return;
        }

        // The cast maps by numeric value. A quiet failure is then shown with its own animation.
        var questResult = (QuestResultAnimations) QuestBehaviour.Result;
        if (questResult == QuestResultAnimations.Failed && QuestBehaviour.FailedQuietly)
            questResult = QuestResultAnimations.FailedQuietly;

        Animator.TrySetInteger(Anim_QuestResult, (int)questResult);
        Animator.TrySetBool(Anim_IsAlreadyCompleted, QuestBehaviour.QuestAsset.HasBeenCompleted);
        Animator.TrySetInteger(Anim_QuestNumber, QuestBehaviour.Options.QuestNumber);
        // Progress reads 0 unless the quest is in progress.
        Animator.TrySetFloat(Anim_Progress, QuestBehaviour.Progress, Anim_ProgressDampTime);

        var questState = QuestBehaviour.State;
        Animator.TrySetInteger(Anim_States, (int)questState);
        shape.enabled = questState != QuestStates.Locked;

        var draggedAnimo = LevelEditor.Instance?.Dragger.DraggedObjectBehaviour as CharacterBehaviour;
        var isDraggingAnimo = draggedAnimo is not null && draggedAnimo.IsEligibleForQuest;
        // The bubble expands while an eligible animo is dragged, while it is hovered, or during
        // the quest, but never while locked.
        var isExpanded = isDraggingAnimo || IsHovered || questState == QuestStates.InProgress;
        Animator.TrySetBool(Anim_IsExpanded, questState != QuestStates.Locked && isExpanded);

        var mTransform = transform;
        // Follows BubblePivotAnchor when set, or else the tracked object's own transform.
        var trackedTransform = _trackedObject.BubblePivotAnchor ? _trackedObject.BubblePivotAnchor.transform : _trackedObject.transform;
        mTransform.position = trackedTransform.position;

        mTransform.rotation = trackedTransform.rotation;

        Animator.TrySetBool(Anim_IsPlayingCompleteAnimation, IsPlayingTerminalAnimation);
        Animator.TrySetBool(Anim_IsKeyQuest, QuestBehaviour.Options.IsKeyQuest);
    }

    /// <summary>
    /// Called when the user clicks on a quest bubble
    /// </summary>
    protected override bool OnClick()
    {
        var aui = AnimoUI.Instance;
        // Without an AnimoUI instance the click is reported as not handled.
        if (!aui) return false;
        aui.OnQuestBubbleClick(this);
        return true;
    }

    public void SetTarget(QuestBehaviour quest, int markerIndex)
    {
        QuestBehaviour = quest;
        MarkerIndex = markerIndex;
        // A null quest also clears the icon.
        QuestSprite.sprite = quest != null ? quest.Options.QuestIcon : null;
    }

    /// <summary>
    /// Terminal state is complete
    /// </summary>
    public void OnCompleteAnimationComplete()
    {
        // The next LateUpdate then resumes picking the tracked object.
        IsPlayingTerminalAnimation = false;
    }
}
