/*
 * Drives a character's Unity Animator from simulation state. On each simulation step, AfterStep
 * picks the animator controller for whatever the character holds and resets the turn. It then
 * turns the character's main intent, or an incoming hit, into an action integer with detail
 * parameters, and fires the reward triggers. Every frame, Update pushes ongoing flags (paused,
 * training, stunned, water, husk mode and so on) from the attached behaviour, or in photo-booth
 * mode from a behaviour looked up by CharacterId. A grid offset recorded for walks and turns is
 * applied in LateUpdate, but only while a GridOffsetSMB has entered. One of the two Initialize
 * methods must run first, because they set the mode, id and attached behaviour that the controller
 * choice and Update read.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.HeuristicAI;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class CharacterAnimation : ActorAnimation
{
    [Header("Settings")]
    public int HuskId;

    [Tooltip("The sprite used to represent this object in selector popups.")]
    public Sprite Icon;

    [Tooltip("The sprite used to represent this object in selector popups.")]
    public Sprite HuskSprite;

    [Header("Default Controllers")]
    public RuntimeAnimatorController NoHeldItemController;
    public RuntimeAnimatorController NoHeldItemAutonimoController;

    [Header("References")]
    public Animator Animator;
    public override Animator MainAnimator => Animator;

    [Header("Photobooth")]
    [FormerlySerializedAs("PortraitController")]
    public RuntimeAnimatorController PhotoboothController;
    public PhotoBoothStates PhotoBoothState;
    public bool IsPhotoBoothAnimator;

    /// <summary>
    /// Each [AnimatorParameter] int is passed as the parameter argument of the Animator TrySet
    /// calls in this class.
    /// </summary>
    [AnimatorParameter] public int IsPhotoBooth;
    [AnimatorParameter] public int PhotoBoothStateNumber;
    [AnimatorParameter] public int IsResettingBrain;
    [AnimatorParameter] public int CosmeticChanged;

    [Header("Pickup")]
    [AnimatorParameter] public int TurnProgress;
    [AnimatorParameter] public int ResetTurn;
    [AnimatorParameter] public int CharacterAction;
    [AnimatorParameter] public int SpecialWait;

    [Header("Use")]
    [AnimatorParameter] public int IsContinuingUse;
    [AnimatorParameter] public int UsedItemId;
    [AnimatorParameter] public int UsedTargetItemId;
    [AnimatorParameter] public int UseDirection;

    [Header("Movement")]
    [AnimatorParameter] public int MoveY;
    [AnimatorParameter] public int RotateDirection;

    [Header("Other")]
    [AnimatorParameter] public int ReceiveHitTypeId;
    [AnimatorParameter] public int IsHovered;
    [AnimatorParameter] public int IsStunned;
    [AnimatorParameter] public int IsInHuskMode;
    [AnimatorParameter] public int IsAutonimo;
    [AnimatorParameter] public int ExitingHuskMode;
    [AnimatorParameter] public int NewCheckpoint;
    [AnimatorParameter] public int IsPickedUp;
    [AnimatorParameter] public int IsHelpless;
    [AnimatorParameter] public int IsUponDeepWater;
    [AnimatorParameter] public int IsUponShallowWater;
    [AnimatorParameter] public int IsPlayerInCloud;
    [AnimatorParameter] public int IsAsleep;
    [AnimatorParameter] public int IsAnimoTraining;
    [AnimatorParameter] public int IsPaused;
    [AnimatorParameter] public int IsWaitingForQuestPartner;
    [AnimatorParameter] public int IsDestroyed;
    [AnimatorParameter] public int OnSpawn;
    public Transform ItemAnchor = null;

    [Header("Rewards")]
    [AnimatorParameter] public int ReceivedPositiveReward;
    [AnimatorParameter] public int PositiveRewardStrength;
    [AnimatorParameter] public int ReceivedNegativeReward;
    [AnimatorParameter] public int NegativeRewardStrength;
    [AnimatorParameter] public int IsAutonimoDefeated;
    [AnimatorParameter] public int IsStandStillAutonimo;

    [Header("State")]
    [ReadOnly]
    public bool IsWaitingForDrop;

    /// <summary>
    /// Written by SetGridOffset during AfterStep and applied to the local transform by LateUpdate
    /// while an offset SMB is active.
    /// </summary>
    [SerializeField] private Vector3 OffsetPosition;
    [SerializeField] private Quaternion OffsetRotation;

    public int CharacterId { get; set; }
    public GridOffsetSMB OffsetSMB { get; set; }

    /// <summary>
    /// Source type ids whose OnTargetedIntent plays the ReceiveHit action; with an empty list, hits
    /// never override the intent animation.
    /// </summary>
    public List<TypeIds> ReceivableTypeIds = new List<TypeIds>();
    
    public bool DummyVariable;

    private CharacterBehaviour _attachedCharacterBehaviour;

    /// <summary>
    /// True when no behaviour is attached (photo-booth mode or before InitializeGrid), when that
    /// behaviour has no level, or when the level is not playing.
    /// </summary>
    private bool IsLevelPaused => _attachedCharacterBehaviour == null
                                  || _attachedCharacterBehaviour.Level == null
                                  || _attachedCharacterBehaviour.Level.IsPlaying == false;

    /// <summary>
    /// Dropping is allowed while the level is paused, or once the post-step drop wait has been
    /// cleared by EndDropDelay or Update.
    /// </summary>
    public override bool CanDrop => IsLevelPaused || IsWaitingForDrop == false;

    /// <summary>
    /// Mode, id and behaviour are assigned before SwapControllerIfNeeded, because the controller
    /// choice reads IsPhotoBoothAnimator and _attachedCharacterBehaviour.
    /// </summary>
    public void InitializeGrid(CharacterBehaviour characterBehaviour)
    {
        IsPhotoBoothAnimator = false;
        CharacterId = characterBehaviour.Character.CharacterId;
        _attachedCharacterBehaviour = characterBehaviour;
        SwapControllerIfNeeded();
        
        // Restores an in-progress continuous use, so a character set up mid-use starts in the
        // continuing-use animation instead of idle.
        if (_attachedCharacterBehaviour && _attachedCharacterBehaviour.Character.ContinuousUseItem != null)
        {
            // A missing used item is reported as TypeIds.NONE, not skipped.
            var usedItemTypeId = _attachedCharacterBehaviour.Character.UsedItem?.TypeId ?? TypeIds.NONE;
            Animator.TrySetInteger(UsedItemId, (int)usedItemTypeId);
            Animator.TrySetBool(IsContinuingUse, true);
        }
    }

    /// <summary>
    /// With no attached behaviour, IsLevelPaused is always true here and the controller resolves to
    /// PhotoboothController.
    /// </summary>
    public void InitializePhotoBooth(int characterId)
    {
        IsPhotoBoothAnimator = true;
        CharacterId = characterId;
        _attachedCharacterBehaviour = null;
        SwapControllerIfNeeded();
    }

    public void AfterStep(CharacterBehaviour characterBehaviour)
    {
        var character = characterBehaviour.Character;
        // True whenever the held object changed since the previous turn, which covers both picking
        // up and letting go.
        var hasUnheldItem = character.LastTurnHeldObject != character.HeldObject;

        // A flinch does not make the character wait before dropping; any other intent with a
        // changed held object does.
        IsWaitingForDrop = hasUnheldItem && character.MainIntent is not FlinchIntent;
        
        // The controller is swapped before any parameter is set, so this turn's parameters are
        // written to the controller that will play it.
        SwapControllerIfNeeded();
        
        Animator.TrySetTrigger(ResetTurn);
        // A null LastSpecialWait is sent as 0.
        Animator.TrySetInteger(SpecialWait, (int)(characterBehaviour.LastSpecialWait ?? 0));
        
        // Receive hit intents are allowed to override other animations
        var receiveHitIntent = character.FindIssuedIntent<OnTargetedIntent>();
        // The hit animation wins over the main intent only when the hit's source type is listed in
        // ReceivableTypeIds.
        if (receiveHitIntent != null && ReceivableTypeIds.Contains(receiveHitIntent.OriginIntent.Source.TypeId))
        {
            Animator.TrySetInteger(CharacterAction, (int)CharacterActions.ReceiveHit);
            Animator.TrySetInteger(ReceiveHitTypeId, (int)receiveHitIntent.OriginIntent.Source.TypeId);
        }
        else
        {
            // C# takes the first matching case, so the failed UseIntent case sits above the
            // general UseIntent case, and the successful GrabIntent and blocked WalkIntent cases
            // sit above their catch-all cases.
            switch (character.MainIntent)
            {
                case OnCatchIntent onCatchIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.Catch);
                    Animator.TrySetInteger(UsedTargetItemId, ObjectRegistry.ToInt(onCatchIntent.CaughtObject?.TypeId));
                    break;
                case TapIntent tapIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.Press);
                    Animator.TrySetInteger(UsedTargetItemId, ObjectRegistry.ToInt(tapIntent.Source?.TypeId));
                    break;
                case OnUseNothingIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.UseNothing);
                    break;
                // A failed use plays the same UseNothing action but still reports which item was
                // tried.
                case UseIntent { DidSucceed: false } failedUseIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.UseNothing);
                    Animator.TrySetInteger(UsedItemId, (int)failedUseIntent.Source.TypeId);
                    break;
                case HeldUseIntent heldUseIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.SpecialAction);
                    Animator.TrySetInteger(UsedItemId, (int)heldUseIntent.Source.TypeId);
                    Animator.TrySetBool(IsContinuingUse, character.DidContinueUse);
                    Animator.TrySetInteger(UsedTargetItemId, ObjectRegistry.ToInt(heldUseIntent.UseTarget?.TypeId));
                    break;
                case UseIntent useIntent:
                    {
                        Animator.TrySetInteger(CharacterAction, (int)CharacterActions.UseHeldObject);
                        Animator.TrySetInteger(UsedItemId, (int)useIntent.Source.TypeId);
                        Animator.TrySetBool(IsContinuingUse, character.DidContinueUse);
                        // The use direction is sent relative to the character's facing, not as a
                        // world direction.
                        var relativeDirection = useIntent.Source.Direction.GetRelativeDirection(character.Transform.Forward);
                        Animator.TrySetInteger(UseDirection, (int)(Directions)relativeDirection);
                        break;
                    }
                // Only the Success and Replaced results count as a pickup; any other Result
                // reaches the PickUpFail case below.
                case GrabIntent { Result: GrabIntent.Results.Success or GrabIntent.Results.Replaced }:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.Pickup);
                    break;
                case GrabIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.PickUpFail);
                    break;
                case WalkIntent { MoveResult: MoveResults.Blocked }:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.Blocked);
                    break;
                case WalkIntent walkIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.Walk);
                    // Walks record a translation of one block forward plus the vertical step. For
                    // example, a MoveDelta.Y of 1 gives translation (0, 1, 1).
                    var moveDelta = walkIntent.MoveDelta.Y;
                    SetGridOffset(new Vec3Int(0, moveDelta, 1), Directions.NONE);
                    Animator.TrySetInteger(MoveY, moveDelta);
                    break;
                case TurnIntent turnIntent:
                    Animator.TrySetInteger(CharacterAction, (int)CharacterActions.Turn);
                    Animator.TrySetInteger(RotateDirection, (int)turnIntent.Direction);
                    SetGridOffset(Vec3Int.Zero, turnIntent.Direction);
                    break;
                // Action 0 is sent for any intent not matched above, including a null MainIntent.
                default:
                    Animator.TrySetInteger(CharacterAction, 0);
                    break;
            }
        }
        
        // Reward triggers are evaluated after every step, whichever action branch ran.
        DoRewardAnimation(characterBehaviour);
    }

    /// <summary>
    /// With no AnimoAgent both totals are 0, so neither trigger fires. When both totals reach
    /// magnitude 1 or more, both the negative and the positive trigger fire in the same step.
    /// </summary>
    private void DoRewardAnimation(CharacterBehaviour characterBehaviour)
    {
        var totalNegativeReward = characterBehaviour.AnimoAgent?.RewardEvaluator.GetTotalNegativeReward() ?? 0;
        var totalPositiveReward = characterBehaviour.AnimoAgent?.RewardEvaluator.GetTotalPositiveReward() ?? 0;
                
        var negativeRewardMagnitude = RewardValueMagnitude(totalNegativeReward);
        var positiveRewardMagnitude = RewardValueMagnitude(totalPositiveReward);
                
        if(negativeRewardMagnitude > 0)
        {
            Animator.TrySetInteger(NegativeRewardStrength, negativeRewardMagnitude);
            Animator.TrySetTrigger(ReceivedNegativeReward);
        }
        if(positiveRewardMagnitude > 0)
        {
            Animator.TrySetInteger(PositiveRewardStrength, positiveRewardMagnitude);
            Animator.TrySetTrigger(ReceivedPositiveReward);
        }
    }

    /// <summary>
    /// Photo-booth animators have no attached behaviour, so the live behaviour is looked up every
    /// frame by CharacterId.
    /// </summary>
    private void Update()
    {
        var behaviour = IsPhotoBoothAnimator ? GetPhotoBoothCharacterBehaviour() : _attachedCharacterBehaviour;
        var character = behaviour == null ? null : behaviour.Character;
        
        // While paused, the drop wait is cleared each frame and the controller is re-checked, so
        // held-item changes made in the editor take effect without a step.
        if (IsLevelPaused)
        {
            IsWaitingForDrop = false;
            SwapControllerIfNeeded();
        }
        
        // Photo-booth animators never receive AfterStep, so rewards are replayed on the frame the
        // looked-up behaviour last stepped, detected by matching LastStepFrame to Time.frameCount.
        if (IsPhotoBoothAnimator && behaviour && behaviour.LastStepFrame == Time.frameCount)
        {
            DoRewardAnimation(behaviour);
        }

        Animator.TrySetBool(IsPhotoBooth, IsPhotoBoothAnimator);
        Animator.TrySetInteger(PhotoBoothStateNumber, (int)PhotoBoothState);

        // No TrainingSessionManager instance counts as not training.
        var isTraining = TrainingSessionManager.Instance?.IsAgentTraining(CharacterId) ?? false;
        var isResetting = CommonSaveData.IsCharacterResetting(CharacterId);
                
        Animator.TrySetBool(IsAnimoTraining, isTraining);
        Animator.TrySetBool(IsResettingBrain, isResetting);
        Animator.TrySetBool(IsWaitingForQuestPartner, behaviour != null && behaviour.CurrentQuest != null && behaviour.CurrentQuest.Value.quest.State == QuestStates.WaitingForPartner);
        Animator.TrySetBool(IsStunned, character?.IsStunned ?? false);

        // Prefers the behaviour's own level and falls back to the LevelManager's current level;
        // the Unity object truth test also treats a destroyed level as absent.
        var levelBehaviour = behaviour?.Level ? behaviour.Level : LevelManager.Instance.Level;
        
        // No level at all counts as paused.
        var isPaused = levelBehaviour == null || levelBehaviour.IsPlaying == false;
        Animator.TrySetBool(IsPaused, isPaused);

        var isInCloud = LevelEditor.Instance?.LevelManager.Mode == LevelManagerModes.TrainingCloud;
        Animator.TrySetBool(IsPlayerInCloud, isInCloud);

        // The flags above are set even without a character; the ones below need both a character
        // and a live behaviour.
        if (character is null || !behaviour)
            return;
        
        Animator.TrySetBool(IsAutonimoDefeated, behaviour && (behaviour.IsAutonimo && behaviour.IsInDefeat));

        if (levelBehaviour)
            Animator.TrySetFloat(TurnProgress, levelBehaviour.TurnProgress);
        
        // Reset after turn animation to avoid being desynced (eg looking idle after destroyed)
        Animator.TrySetBool(IsDestroyed, behaviour.ShouldBeDestroyed);

        Animator.TrySetBool(IsAsleep, behaviour.IsAsleep);
        Animator.TrySetBool(IsHovered, behaviour.IsHovered);
        Animator.TrySetBool(IsPickedUp, behaviour.IsPickedUp);
        Animator.TrySetBool(IsAutonimo, behaviour.IsAutonimo);
        Animator.TrySetBool(IsInHuskMode, behaviour.IsInHuskMode);
        Animator.TrySetBool(IsHelpless, behaviour.IsHelpless);
        Animator.TrySetBool(IsUponDeepWater, character.IsInDeepWater);
        Animator.TrySetBool(IsUponShallowWater, character.IsInShallowWater);
        
        Animator.TrySetBool(IsStandStillAutonimo, character != null
                                                       && character.HeuristicBehaviour == HeuristicBehaviours.Idle
                                                       && character.ForceHeuristicBehaviour);
    }

    /// <summary>
    /// The rotation undoes a turn toward the given direction on the XZ plane. The position is the
    /// negated translation scaled by GridView.BlockSize. For example, translation (0, 1, 1) with a
    /// block size of (1, 0.5, 1) gives an OffsetPosition of (0, -0.5, -1).
    /// </summary>
    private void SetGridOffset(Vec3Int translation, Directions direction)
    {
        OffsetRotation = Quaternion.Inverse(Quaternion.LookRotation(((Vec2Int)direction).X0Z.ToUnity(), Vector3.up));
        OffsetPosition = -new Vector3(
            translation.X * GridView.BlockSize.x,
            translation.Y * GridView.BlockSize.y,
            translation.Z * GridView.BlockSize.z
        );
    }

    /// <summary>
    /// The offset is applied only while an offset SMB is active; otherwise the transform is reset
    /// to zero position and identity rotation each frame.
    /// </summary>
    private void LateUpdate()
    {
        if (OffsetSMB == null)
        {
            transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
        else
        {
            transform.SetLocalPositionAndRotation(OffsetPosition, OffsetRotation);
        }
    }

    public override void EnterSMB(GridOffsetSMB smb)
    {
        OffsetSMB = smb;
    }

    /// <summary>
    /// Only the SMB that is currently registered clears the slot. A different SMB exiting logs an
    /// error and leaves the current one in place, and an exit with no registered SMB does nothing.
    /// </summary>
    public override void ExitSMB(GridOffsetSMB smb)
    {
        if (OffsetSMB == null)
            return;
            
        if (OffsetSMB != smb)
            Debug.LogError("Overlapping offset SMBs in animator", this);
        else
            OffsetSMB = null;
    }

    /// <summary>
    /// Looks in the current level's controller first, then at a character being dragged in the
    /// level editor with the same CharacterId; null when neither matches.
    /// </summary>
    public CharacterBehaviour GetPhotoBoothCharacterBehaviour()
    {
        if (LevelManager.Instance.Level is var level && level != null && level.Controller.GetCharacterBehaviour(CharacterId) is var levelCharacter && levelCharacter != null)
            return levelCharacter;
        
        if (LevelEditor.Instance is var editor && editor != null && editor.Dragger.DraggedObjectBehaviour is CharacterBehaviour draggedCharacter && draggedCharacter.Character.CharacterId == CharacterId)
            return draggedCharacter;
            
        return null;
    }

    public void OnBrainReceived()
    {
        Animator.TrySetTrigger(NewCheckpoint);
    }
    
    public void UnlockHuskMode()
    {
        Animator.TrySetTrigger(ExitingHuskMode);
    }

    /// <summary>
    /// Has no effect in photo-booth mode, where no behaviour is attached.
    /// </summary>
    public void OnExitedHuskMode()
    {
        if (_attachedCharacterBehaviour != null)
            _attachedCharacterBehaviour.IsInHuskMode = false;
    }

    public void OnCosmeticChanged()
    {
        Animator.TrySetTrigger(CosmeticChanged);
    }
    
    /// <summary>
    /// Lets CanDrop become true before the next step clears or sets the wait again.
    /// </summary>
    public void EndDropDelay()
    {
        IsWaitingForDrop = false;
    }
    
    /// <summary>
    /// The current state is captured before the swap so that, after Rebind, playback resumes in the
    /// same state at the same normalized time. Nothing happens when the controller is unchanged.
    /// </summary>
    public void SwapControllerIfNeeded()
    {
        var newController = GetCurrentAnimatorController(_attachedCharacterBehaviour);
        var previousState = Animator.GetCurrentAnimatorStateInfo(0);
        
        if (Animator.runtimeAnimatorController != newController)
        {
            Animator.runtimeAnimatorController = newController;
            Animator.Rebind();
            if(!IsPhotoBoothAnimator) // Character portraits don't animate properly when restarted
                Animator.Play(previousState.shortNameHash, 0, previousState.normalizedTime);
        }
    }

    /// <summary>
    /// Priority is the photo-booth controller, then the held item's controller (its autonimo
    /// variant when the character is autonimo and one is assigned), then the no-item autonimo
    /// controller if assigned, and finally NoHeldItemController.
    /// </summary>
    private RuntimeAnimatorController GetCurrentAnimatorController(CharacterBehaviour behaviour)
    {
        var heldItemBehaviour = behaviour != null ? behaviour.HeldItemBehaviour : null;
        var holdableObject = heldItemBehaviour == null ? null : heldItemBehaviour.HoldableObject;
        var isAutonimo = behaviour != null && behaviour.IsAutonimo;
        
        if (IsPhotoBoothAnimator)
            return PhotoboothController;

        var itemAsset = PrefabLibrary.Instance.GetItemAsset(holdableObject?.TypeId);
        if (itemAsset != null)
        {
            if (isAutonimo && itemAsset.HeldCharacterAutonimoAnimator)
                return itemAsset.HeldCharacterAutonimoAnimator;
            
            return itemAsset.HeldCharacterAnimator;
        }
        
        if (isAutonimo && NoHeldItemAutonimoController)
            return NoHeldItemAutonimoController;
        
        return NoHeldItemController;
    }
    public void TriggerSpawn()=> Animator.TrySetTrigger(OnSpawn);

    /// <summary>
    /// Maps the absolute reward to a strength of 0 to 3 using decade thresholds. For example, -15
    /// gives 2, 250 gives 3 and 0.5 gives 0, and a 0 result means no trigger fires.
    /// </summary>
    internal static int RewardValueMagnitude(float amt) {
        var amount = Mathf.Abs(amt);
        return amount switch {
            >= 100 => 3,
            >= 10 => 2,
            >= 1 => 1,
            _ => 0
        };
    }
}
