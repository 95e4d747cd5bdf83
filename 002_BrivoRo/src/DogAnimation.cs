/*
 * Drives the dog's Animator from the simulation and offsets its model so each move animates out of
 * the previous grid pose. Update copies per-frame state into animator parameters, such as pause,
 * water, fire, sleep, frustration and tail speed. AfterStep runs once per simulation step: it sets
 * the turn's first and second actions, the bark and pet flags, and precomputes one pose offset for
 * each of the two moves. The animator's offset state machine behaviours then call EnterSMB and
 * ExitSMB. The count of entered behaviours picks which offset LateUpdate applies, so AfterStep
 * must reset that count before the new turn's behaviours are entered.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Tools;
using UnityEngine;

/// <summary>
/// Animation controller for Dog. Handles animation state, and moving to a new grid position.
/// </summary>
public class DogAnimation : ActorAnimation
{
    public Animator Animator;
    public Transform ItemAnchor = null;
    public DogObjectBehaviour DogBehaviour = null;
    
    [Header("Parameters")]
    [AnimatorParameter] public int Anim_ResetTurn;
    [AnimatorParameter] public int Anim_TurnProgress;
    [AnimatorParameter] public int Anim_IsPaused;
    [AnimatorParameter] public int Anim_FirstAction;
    [AnimatorParameter] public int Anim_SecondAction;
    [AnimatorParameter] public int Anim_DogState;
    [AnimatorParameter] public int Anim_IsHoldingItem;
    [AnimatorParameter] public int Anim_IsBeingPet;
    [AnimatorParameter] public int Anim_Frustration;
    [AnimatorParameter] public int Anim_BarkTrigger;
    [AnimatorParameter] public int Anim_TailSpeed;
    [AnimatorParameter] public int Anim_IsDestroyed;
    [AnimatorParameter] public int Anim_MoveY;
    [AnimatorParameter] public int Anim_IsPickedUp;
    [AnimatorParameter] public int Anim_IsUponFire;
    [AnimatorParameter] public int Anim_IsUponWater;
    [AnimatorParameter] public int Anim_IsInDeepWater;
    [AnimatorParameter] public int Anim_IsSleeping;
    
    /// <summary>
    /// Counts offset behaviours entered since the last AfterStep. AfterStep resets it to -1, so the
    /// first EnterSMB makes it 0 and the second makes it 1, which selects the offset that
    /// LateUpdate applies.
    /// </summary>
    private int moveIndex;
    /// <summary>
    /// The first move's offsets are expressed in the frame the dog has after both moves of the
    /// turn. The second move's offsets are relative to the frame after the second move only.
    /// AfterStep recomputes both.
    /// </summary>
    [SerializeField] private Vector3 FirstMovePositionOffset;
    [SerializeField] private Quaternion FirstMoveRotationOffset;
    [SerializeField] private Vector3 SecondMovePositionOffset;
    [SerializeField] private Quaternion SecondMoveRotationOffset;
    
    /// <summary>
    /// Set in AfterStep when the held object changed this turn. It is cleared by EndDropDelay or
    /// whenever the level stops playing, and while it is set CanDrop is false.
    /// </summary>
    [ReadOnly] public bool IsWaitingForDrop;
    
    public DogObject Dog => DogBehaviour.Dog;
    public override Animator MainAnimator => Animator;
    public GridOffsetSMB OffsetSMB { get; set; }

    public enum DogAnimations
    {
        Wait,
        MoveForward,
        TurnRight,
        TurnLeft,
        TurnAround,
        Grab,
        Drop,
        Poop,
        MoveFail,
    }
    
    /// <summary>
    /// Whether the simulation isn't running, or if it's paused.
    /// </summary>
    private bool IsLevelPaused => DogBehaviour == null || DogBehaviour.Level == null || !DogBehaviour.Level.IsPlaying;

    /// <summary>
    /// A paused or stopped level allows a drop whatever the wait flag says.
    /// </summary>
    public override bool CanDrop => IsLevelPaused || !IsWaitingForDrop;

    private void Update()
    {
        if (!DogBehaviour) return;

        if (IsLevelPaused) IsWaitingForDrop = false;
        
        // Falls back to the level manager's level when the behaviour has none. With no level at
        // all, turn progress reads as complete (1) and the animator is told it is paused.
        var level = DogBehaviour.Level ? DogBehaviour.Level : LevelManager.Instance.Level;
        Animator.TrySetFloat(Anim_TurnProgress, level != null ? level.TurnProgress : 1f);
        Animator.TrySetBool(Anim_IsPaused, level == null || !level.IsPlaying);
        
        Animator.TrySetBool(Anim_IsDestroyed, Dog.WasDestroyedOrTransformed);
        Animator.TrySetBool(Anim_IsPickedUp, DogBehaviour.IsPickedUp);

        var voxelGrid = Dog.Grid;
        Animator.TrySetBool(Anim_IsUponFire, voxelGrid?.GetObjectAt<FireObject>(Dog.Cell) != null);

        var groundMaterial = voxelGrid?.GetGroundMaterialAt(Dog.Cell);
        Animator.TrySetBool(Anim_IsUponWater,
            groundMaterial is GroundMaterials.Water or GroundMaterials.DeepWater);
        Animator.TrySetBool(Anim_IsInDeepWater,
            groundMaterial is GroundMaterials.DeepWater);
        
        // Sleeping shows only when the flag and the Sleeping state agree.
        Animator.TrySetBool(Anim_IsSleeping, Dog is { IsSleeping: true, State: DogObject.States.Sleeping });

        // Frustration is negative play patience while playing, boredom while wandering, and zero
        // in any other state.
        Animator.TrySetFloat(Anim_Frustration, Dog.State switch
        {
            DogObject.States.Playing => -Dog.PlayPatience,
            DogObject.States.Wander => Dog.Boredom,
            _ => 0f
        });
        
        Animator.TrySetBool(Anim_IsHoldingItem, Dog.HeldObject != null);
        Animator.TrySetInteger(Anim_DogState, (int)Dog.State);

        // Tail speed falls with the distance to the play partner, or else to the actor of
        // interest. Zero distance gives 1, and a distance of five or more gives 0. With no such
        // actor or no grid it stays 0.
        var other = Dog.PlayPartner ?? Dog.ActorOfInterest;
        var wagSpeed = 0f;
        if (other != null && voxelGrid != null)
        {
            var dist = Vec3Int.Distance(Dog.Position, other.Position) / 5;
            wagSpeed = 1f - MathHelpers.Clamp(dist, 0f, 1f);
        }
        
        Animator.TrySetFloat(Anim_TailSpeed, wagSpeed);
    }

    public void AfterStep()
    {
        var itemChanged = Dog.LastTurnHeldObject != Dog.HeldObject;
        // A flinch never starts a drop wait, even if the held item changed.
        IsWaitingForDrop = itemChanged && Dog.MainIntent is not FlinchIntent;

        Animator.TrySetTrigger(Anim_ResetTurn);
        Animator.TrySetBool(Anim_IsPaused, false);
        
        var petIntent = Dog.FindIssuedIntent<PetDogIntent>();
        Animator.TrySetBool(Anim_IsBeingPet, petIntent?.DidSucceed ?? false);
        
        // The `is ... or` pattern binds before &&, so the dog barks on a state transition into
        // Playing or Poop, or whenever ForceNextBark is set. The flag is cleared right after, so a
        // forced bark fires only once.
        if (Dog?.DidTransitionState is true && Dog.State is DogObject.States.Playing or DogObject.States.Poop || DogBehaviour.ForceNextBark)
            Animator.TrySetTrigger(Anim_BarkTrigger);
        DogBehaviour.ForceNextBark = false;

        var moveIntent = Dog.MainIntent as DogMoveIntent;
        var nextMoveIntent = moveIntent?.nextMoveIntent;
        // Without a move intent, the dog's FirstAction is used and the second action defaults to
        // Wait.
        var firstAction = moveIntent?.EffectiveAction ?? Dog.FirstAction;
        var secondAction = nextMoveIntent?.EffectiveAction ?? DogObject.Actions.Wait;
        
        // The casts rely on each Actions value having the same number as the matching
        // DogAnimations member. A failed first move plays MoveFail, while a failed second move
        // falls back to Wait.
        var firstAnimationAction = moveIntent != null && moveIntent.MoveResult == DogMoveIntent.DogMoveResults.Failed ? 
            DogAnimations.MoveFail : 
            (DogAnimations)firstAction;
        var secondAnimationAction = nextMoveIntent != null && nextMoveIntent.MoveResult == DogMoveIntent.DogMoveResults.Failed ? 
            DogAnimations.Wait : 
            (DogAnimations)secondAction;
        
        Animator.TrySetInteger(Anim_FirstAction, (int)firstAnimationAction);
        Animator.TrySetInteger(Anim_SecondAction, (int)secondAnimationAction);
        
        Animator.TrySetInteger(Anim_MoveY, moveIntent?.MoveDelta.Y ?? 0);
        
        moveIndex = -1;
        
        var firstOffset = GetMoveOffset(moveIntent);
        var secondOffset = GetMoveOffset(nextMoveIntent);
        
        (SecondMovePositionOffset, SecondMoveRotationOffset) = secondOffset;
        FirstMovePositionOffset = SecondMovePositionOffset + SecondMoveRotationOffset * firstOffset.position;
        FirstMoveRotationOffset = SecondMoveRotationOffset * firstOffset.rotation;
    }

    public void EndDropDelay() => IsWaitingForDrop = false;

    /// <summary>
    /// Gets coordinates that are relative to the dog's previous coordinate system. Used to smoothly interpolate the
    /// signal of each intent.
    /// </summary>
    private static (Vector3 position, Quaternion rotation) GetMoveOffset(DogMoveIntent moveIntent)
    {
        return moveIntent == null ? (position: Vector3.zero, rotation: Quaternion.identity) : moveIntent.MoveResult switch
        {
            DogMoveIntent.DogMoveResults.NotStarted or DogMoveIntent.DogMoveResults.Failed => (Vector3.zero, Quaternion.identity),
            DogMoveIntent.DogMoveResults.MovedForward => (position: ToUnityOffset(Vec3Int.Back), Quaternion.identity),
            DogMoveIntent.DogMoveResults.TeleportedDrop or DogMoveIntent.DogMoveResults.TeleportedDescend => (position: 
                ToUnityOffset(new Vec3Int(0, -moveIntent.MoveDelta.Y, -1)), Quaternion.identity),
            DogMoveIntent.DogMoveResults.Turned => 
                (position: Vector3.zero, 
                    rotation: Quaternion.Inverse(Quaternion.LookRotation(((Vec2Int)(moveIntent.EffectiveAction switch
                    {
                        DogObject.Actions.LeftTurn => Directions.Left,
                        DogObject.Actions.RightTurn => Directions.Right,
                        DogObject.Actions.AroundTurn => Directions.Backward,
                        _ => throw new ArgumentOutOfRangeException()
                    })).X0Z.ToUnity(), Vector3.up))),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Scales each grid component by the matching block size, giving world units.
    /// </summary>
    private static Vector3 ToUnityOffset(Vec3Int offset) => new(
        offset.X * GridView.BlockSize.x, 
        offset.Y * GridView.BlockSize.y,
        offset.Z * GridView.BlockSize.z);

    private void LateUpdate()
    {
        // With no offset behaviour active, the model sits at its anchor. For moveIndex values
        // other than 0 or 1, the transform is left as it was.
        if (OffsetSMB == null) transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        else if (moveIndex == 0) transform.SetLocalPositionAndRotation(FirstMovePositionOffset, FirstMoveRotationOffset);
        else if (moveIndex == 1) transform.SetLocalPositionAndRotation(SecondMovePositionOffset, SecondMoveRotationOffset);
    }

    public override void EnterSMB(GridOffsetSMB smb)
    {
        OffsetSMB = smb;
        moveIndex++;
    }

    public override void ExitSMB(GridOffsetSMB smb)
    {
        if (OffsetSMB == null) return;
        // A mismatched exit logs an error and keeps the current behaviour, so only the matching
        // exit clears it.
        if (OffsetSMB != smb) Debug.LogError("Overlapping offset SMBs in animator", this);
        else OffsetSMB = null;
    }
}
