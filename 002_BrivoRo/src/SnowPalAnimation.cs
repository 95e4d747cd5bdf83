/*
 * Drives the snow pal's Animator from the simulation. Update copies per-frame state such as pause,
 * water, fire, health and sleep into parameters. AfterStep runs once per step: it picks a single
 * action from the main intent, with a receivable hit taking priority, and stores one pose offset
 * for walks and turns. LateUpdate applies that offset only while an offset state machine behaviour
 * is active, as tracked by EnterSMB and ExitSMB. WasSleeping and LastAlertness carry values from
 * the previous step, which lets the code detect sleep transitions and rising alertness.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.SnowPal;
using UnityEngine;

public class SnowPalAnimation : ActorAnimation
{
    [Header("References")]
    public Animator Animator = null;
    public SnowPalBehaviour SnowPalBehaviour = null;
    public Transform HeldItemAnchor = null;
    
    [Header("Action")]
    [AnimatorParameter] public int Anim_ResetTurn;
    [AnimatorParameter] public int Anim_Action;
    [AnimatorParameter] public int Anim_State;
    [AnimatorParameter] public int Anim_SpecialWaits; 
    [AnimatorParameter] public int Anim_TurnProgress;
    [AnimatorParameter] public int Anim_MoveY;
    [AnimatorParameter] public int Anim_IsPaused;
    [AnimatorParameter] public int Anim_IsDestroyed;
    [AnimatorParameter] public int Anim_IsPickedUp;
    [AnimatorParameter] public int Anim_IsUponWater;
    [AnimatorParameter] public int Anim_IsUponFire;
    [AnimatorParameter] public int Anim_IsInDeepWater;
    [AnimatorParameter] public int Anim_IsHoldingItem;
    [AnimatorParameter] public int Anim_RotateDirection;
    [AnimatorParameter] public int Anim_WasHit;
    [AnimatorParameter] public int Anim_HitObjectTypeId;
    [AnimatorParameter] public int Anim_Health;
    [AnimatorParameter] public int Anim_IsSleeping;
    [AnimatorParameter] public int Anim_OnBothered;

    [Header("State")]
    [SerializeField, ReadOnly] private Vector3 OffsetPosition;
    [SerializeField, ReadOnly] private Quaternion OffsetRotation;

    /// <summary>
    /// Only hits from sources whose type id is in this list switch the step to the hit reaction.
    /// </summary>
    public List<TypeIds> ReceivableTypeIds = new();

    public override Animator MainAnimator => Animator;
    public GridOffsetSMB OffsetSMB { get; set; }
    public SnowPalObject SnowPal => SnowPalBehaviour.SnowPal;
    /// <summary>
    /// Filled with the current values on the first AfterStep, so the first comparison sees no
    /// change.
    /// </summary>
    public bool? WasSleeping { get; set; }
    public float? LastAlertness { get; set; }
    public override bool CanDrop => true;

    private void Update()
    {
        if (!SnowPalBehaviour) return;
        
        var level = SnowPalBehaviour.Level ? SnowPalBehaviour.Level : LevelManager.Instance.Level;
        Animator.TrySetFloat(Anim_TurnProgress, level != null ? level.TurnProgress : 1f);
        Animator.TrySetBool(Anim_IsPaused, level == null || !level.IsPlaying);
        
        Animator.TrySetBool(Anim_IsDestroyed, SnowPal.WasDestroyedOrTransformed);
        Animator.TrySetBool(Anim_IsPickedUp, SnowPalBehaviour.IsPickedUp);

        var voxelGrid = SnowPal.Grid;
        Animator.TrySetBool(Anim_IsUponFire, voxelGrid?.GetObjectAt<FireObject>(SnowPal.Cell) != null);

        var groundMaterial = voxelGrid?.GetGroundMaterialAt(SnowPal.Cell);
        Animator.TrySetBool(Anim_IsUponWater,
            groundMaterial is GroundMaterials.Water or GroundMaterials.DeepWater);
        Animator.TrySetBool(Anim_IsInDeepWater,
            groundMaterial is GroundMaterials.DeepWater);
        
        Animator.TrySetBool(Anim_IsHoldingItem, SnowPal.HeldObject != null);
        Animator.TrySetInteger(Anim_State, (int)SnowPal.State);

        // Health falls from 1 with no hits to 0 at MaxHits; for example, hits equal to half of
        // MaxHits give 0.5.
        Animator.TrySetFloat(Anim_Health, 1f - SnowPal.HitCount / (float)SnowPalObject.MaxHits);
        Animator.TrySetBool(Anim_IsSleeping, SnowPal.IsSleeping);
    }

    public void AfterStep()
    {
        Animator.TrySetTrigger(Anim_ResetTurn);
        Animator.TrySetBool(Anim_IsPaused, false);
        
        var atIntent = SnowPal.FindIssuedIntent<OnTargetedIntent>();
        
        WasSleeping ??= SnowPal.IsSleeping;
        LastAlertness ??= SnowPal.Alertness;
            
        // Cases are checked in order. A receivable hit wins over any intent, and the failed-walk
        // case must come before the general walk case, or failed walks would get a walk offset.
        switch (SnowPal.MainIntent)
        {
            case var _ when atIntent != null && ReceivableTypeIds.Contains(atIntent.OriginIntent.Source.TypeId):
                Animator.TrySetBool(Anim_WasHit, true);
                Animator.TrySetInteger(Anim_HitObjectTypeId, (int)atIntent.OriginIntent.Source.TypeId);
                break;
            case ThrowSmallSnowballIntent:
                Animator.TrySetInteger(Anim_Action, 5);
                break;
            case CreateHeldObjectIntent:
                Animator.TrySetInteger(Anim_Action, 6);
                break;
            case WalkIntent { MoveResult: MoveResults.Failed }:
                Animator.TrySetInteger(Anim_Action, 7);
                break;
            case WalkIntent walkIntent:
                Animator.TrySetInteger(Anim_Action, 1);
                var offsetY = walkIntent.MoveDelta.Y;
                // SetGridOffset negates the translation. A walk with a MoveDelta.Y of 1 therefore
                // starts one block lower and one block back.
                SetGridOffset(new Vec3Int(0, offsetY, 1), Directions.Up);
                Animator.TrySetInteger(Anim_MoveY, offsetY);
                break;
            case TurnIntent turnIntent:
                Animator.TrySetInteger(Anim_Action, 2);
                Animator.TrySetInteger(Anim_RotateDirection, (int)turnIntent.Direction);
                SetGridOffset(Vec3Int.Zero, turnIntent.Direction);
                break;
            default:
                Animator.TrySetInteger(Anim_Action, 0);
                // Special waits are set only when no other case matched.
                Animator.TrySetInteger(Anim_SpecialWaits, (int)GetSpecialWait());
                break;
        }
        
        // Updated after the switch, so GetSpecialWait compared against the previous step's sleep
        // state.
        WasSleeping = SnowPal.IsSleeping;
        // Fires the bothered trigger on each step where alertness rose.
        if (SnowPal.Alertness > LastAlertness) Animator.TrySetTrigger(Anim_OnBothered);
        LastAlertness = SnowPal.Alertness;
    }

    /// <summary>
    /// Priority is aiming first, then creation from snowballs this turn, then sleep transitions
    /// judged against WasSleeping, and otherwise Normal.
    /// </summary>
    private SnowPalWaits GetSpecialWait()
    {
        if (SnowPal.IsAiming) return SnowPalWaits.TakeAim;
        if (SnowPal.WasCreatedBySnowballsThisTurn) return SnowPalWaits.Spawn;
        
        if (WasSleeping == true && SnowPal.IsSleeping) return SnowPalWaits.SleepIdle;
        if (WasSleeping == false && SnowPal.IsSleeping) return SnowPalWaits.GoToSleep;
        if (WasSleeping == true && !SnowPal.IsSleeping) return SnowPalWaits.SleepWakeUp;

        return SnowPalWaits.Normal;
    }

    /// <summary>
    /// The rotation is the inverse of facing the given direction, and the position is the
    /// translation scaled by block size and negated.
    /// </summary>
    private void SetGridOffset(Vec3Int translation, Directions direction)
    {
        OffsetRotation = Quaternion.Inverse(
                Quaternion.LookRotation(((Vec2Int)direction).X0Z.ToUnity(), Vector3.up));
        OffsetPosition = -new Vector3(
            translation.X * GridView.BlockSize.x, 
            translation.Y * GridView.BlockSize.y,
            translation.Z * GridView.BlockSize.z);
    }

    private void LateUpdate()
    {
        if (OffsetSMB == null) transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        else transform.SetLocalPositionAndRotation(OffsetPosition, OffsetRotation);
    }

    public override void EnterSMB(GridOffsetSMB smb) => OffsetSMB = smb;

    public override void ExitSMB(GridOffsetSMB smb)
    {
        if (OffsetSMB == null) return;
        // A mismatched exit logs an error and keeps the current behaviour.
        if (OffsetSMB != smb) Debug.LogError("Overlapping offset SMBs in animator", this);
        else OffsetSMB = null;
    }
}
