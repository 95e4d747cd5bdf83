/*
 * Mirrors one simulation GridObject in a Unity GameObject, turning its state into a transform,
 * animator parameters and sounds. Outside code drives it through OnAddedToLevel, BeforeStep and
 * AfterStep around each simulation step, OnRemovedFromLevel and the pick-up hooks, while Start and
 * Update refresh per-frame state. Level acts as the shared switch: while it is set, Update keeps
 * the transform synced. Once it is null and the item is not held, Update counts DeletionDelay down
 * and destroys the GameObject. ItemPush, on the same GameObject, overrides the position during a
 * push.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Fire;

/// <summary>
/// Subclasses supply SimulationType. GridObject must be assigned before Start, Update or AfterStep
/// run, because they read it without a null check.
/// </summary>
public abstract class GridObjectBehaviour : MonoBehaviour
{
    [ReadOnly] public Level Level;
    public abstract Type SimulationType { get; }
    public GridObject GridObject { get; set; }
    public VoxelGrid Grid => GridObject.Grid;

    [Header("Animation")]
    [SerializeField] protected Animator Animator;
    [AnimatorParameter][SerializeField] int Anim_Destroy;
    [AnimatorParameter][SerializeField][FormerlySerializedAs("Anim_DidLevelJustLoad")] int Anim_WasSpawnedByRefresh;
    [Header("Components")]
    [SerializeField] ItemPush Push = null; // Optional push transition
    [Header("Anchors")]
    [SerializeField] Transform BubbleAnchor;
    [SerializeField] Transform FocalAnchor;
    
    [SerializeField] public bool HasCustomPickup;

    [Header("SFX")]
    [SerializeField] private List<ParamTarget> InWaterUseParams = new List<ParamTarget>();
    [SerializeField] private List<ParamTarget> OffWaterUseParams = new List<ParamTarget>();

    public bool IsHovered =>
        LevelEditor.Instance &&
        LevelEditor.Instance.HoveredBehaviour == this;

    public virtual Transform BubblePivotAnchor => BubbleAnchor ? BubbleAnchor : transform;
    public virtual Transform CameraPivotAnchor => FocalAnchor ? FocalAnchor : transform;
    public ObjectInfo ObjectInfo => ObjectRegistry.GetInfo(SimulationType);

    [Header("Deletion")] 
    public float DeletionDelay;
    /// <summary>
    /// Null until OnDeletionUpdate first runs; after that, the seconds left before the GameObject
    /// is destroyed.
    /// </summary>
    private float? _remainingDeletionDelay;

    private bool _hasStartedDestroying;

    /// <summary>
    /// A held item is kept alive even when it has no level; only an unheld item outside a level is
    /// destroyed.
    /// </summary>
    public bool ShouldBeDestroyed =>
        Level == null &&
        IsPickedUp == false;

    public virtual Transform DragAnchor => transform;
    public Transform GridAnchor => Level.View.transform;
    
    public bool IsPickedUp => (this.PickupTransform != null);

    [AnimatorParameter][SerializeField][FormerlySerializedAs("Anim_Hold")] int Anim_IsHeld;
    [AnimatorParameter][SerializeField] int Anim_StartUse;
    [AnimatorParameter][SerializeField] protected int Anim_DidUseMiss;
    [AnimatorParameter][SerializeField] int Anim_StopUse;
    [AnimatorParameter][SerializeField] int Anim_IsStoodUpon;
    [AnimatorParameter][SerializeField] int Anim_IsHovered;
    [AnimatorParameter][SerializeField] int Anim_GridYPosition;
    [AnimatorParameter][SerializeField][FormerlySerializedAs("Anim_IsPickedUp")]  int Anim_IsPickedUpByUser;
    [AnimatorParameter][SerializeField][FormerlySerializedAs("Anim_PickUp")]  int Anim_PickUpByUser;
    [AnimatorParameter][SerializeField] int Anim_Variant;
    [AnimatorParameter][SerializeField] int Anim_IslandId;

    [Header("Medium Animation")]
    [AnimatorParameter][SerializeField] int Anim_IsUponFire;
    [AnimatorParameter][SerializeField] int Anim_IsUponWater;
    [AnimatorParameter][SerializeField] int Anim_IsUponDeepWater;

    /// <summary>
    /// Remembers whether StartUse was fired, so StartUse and StopUse each fire once per transition
    /// rather than on every step.
    /// </summary>
    private bool _isInUse;

    [SerializeField] protected Transform PickupTransform;
    public bool ForceNextBark = false;

    public bool WasRemovedByLevelLoad = false;

    /// <summary>
    /// Falls back to the LevelManager's current level, and to 1 when neither level exists, which
    /// reads as a finished turn.
    /// </summary>
    protected float TurnProgress => Level?.TurnProgress ?? LevelManager.Instance.Level?.TurnProgress ?? 1;

    protected virtual void Awake()
    {
        if (!FocalAnchor)
            FocalAnchor = transform;
    }

    /// <summary>
    /// Repeats the start-use branch of AfterStep, so an item that starts with a completed use
    /// intent opens in its use animation.
    /// </summary>
    protected virtual void Start()
    {
        UseIntent useIntent = GridObject.UsedIntent;
        if (useIntent?.IntentState != Intent.States.Completed)
            useIntent = null;

        if (useIntent != null && !_isInUse)
        {
            _isInUse = true;
            Animator.TryResetTrigger(Anim_StopUse);
            Animator.TrySetTrigger(Anim_StartUse);
        }
        
        if(GridObject.IsOnGrid)
            Animator.TrySetInteger(Anim_GridYPosition, GridObject.Position.Y);

        
        Animator.TrySetInteger(Anim_Variant, GridObject.VariantId);
    }

    /// <summary>
    /// While picked up, the item sits on the pickup transform with zero local offset and rotation.
    /// Otherwise it goes under the level's item parent and is placed from its grid position and
    /// direction. SetParent is called only when the parent differs.
    /// </summary>
    public virtual void SyncTransform(Level level)
    {
        if (PickupTransform != null)
        {
            if(transform.parent != PickupTransform)
                transform.SetParent(PickupTransform);
            
            transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            return;
        }

        if(transform.parent != level.Controller.ItemParent)
            transform.SetParent(level.Controller.ItemParent);
        transform.forward = level.View.GridToWorldDirection(GridObject.Direction);
        transform.position = level.View.GridToWorldPosition(GridObject.Position);
    }

    protected virtual void Update()
    {
        if (Level != null) SyncTransform(Level);

        Animator.TrySetBool(Anim_IsHeld, GridObject is HoldableObject { Holder: not null });
        Animator.TrySetBool(Anim_IsHovered, IsHovered);
        Animator.TrySetBool(Anim_IsStoodUpon, GridObject.IsStoodUpon);
        Animator.TrySetBool(Anim_IsPickedUpByUser, IsPickedUp);

        // The island id is -1 in either cloud mode and the current island's animation id in the
        // overworld. It is -2 in any other mode or when there is no LevelManager, because a null
        // Mode falls to the discard arm.
        int islandId = LevelManager.Instance?.Mode switch
        {
            LevelManagerModes.TrainingCloud or LevelManagerModes.MultiCloud => -1,
            LevelManagerModes.Overworld => LevelManager.Instance.Overworld.CurrentIslandAsset.AnimationId,
            _ => -2,
        };

        Animator.TrySetInteger(Anim_IslandId, islandId);

        if (Grid != null)
        {
            Animator.TrySetBool(Anim_IsUponFire, Grid.GetObjectAt<FireObject>(GridObject.Cell, null) != null);
            // Any material other than Ground counts as water, so deep water sets both IsUponWater
            // and IsUponDeepWater.
            Animator.TrySetBool(Anim_IsUponWater, Grid.GetGroundMaterialAt(GridObject.Cell) != GroundMaterials.Ground);
            Animator.TrySetBool(Anim_IsUponDeepWater, Grid.GetGroundMaterialAt(GridObject.Cell) == GroundMaterials.DeepWater);
        }

        if (ShouldBeDestroyed)
            OnDeletionUpdate();
    }

    /// <summary>
    /// The first call fires Destroy, unless a level load removed the item, and starts the timer at
    /// DeletionDelay without subtracting; each later call subtracts the frame time. With a delay of
    /// 0.5 at 60 frames per second, destruction comes about 30 frames after the first call; with 0
    /// it comes on the first call.
    /// </summary>
    protected virtual void OnDeletionUpdate()
    {
        if (!_hasStartedDestroying)
        {
            _hasStartedDestroying = true;
            if(!WasRemovedByLevelLoad)
                Animator.TrySetTrigger(Anim_Destroy);
            
            _remainingDeletionDelay = this.DeletionDelay;
        }
        else
        {
            _remainingDeletionDelay -= Time.deltaTime;
        }

        if (_remainingDeletionDelay <= 0)
            Destroy(gameObject);
    }

    private void SetCollidersEnabled(bool willEnable)
    {
        foreach(Collider col in GetComponentsInChildren<Collider>(true))
        {
            col.enabled = willEnable;
        }
    }

    protected virtual void OnValidate()
    {
        if (!Push)
            Push = GetComponent<ItemPush>();

        foreach (var target in InWaterUseParams)
            target.OnValidate();
        foreach (var target in OffWaterUseParams)
            target.OnValidate();
    }

    /// <summary>
    /// Expects Level and GridObject to be set already. WasSpawnedByRefresh is true only for a
    /// non-user add before the level has stepped. The medium flags are set here so they are correct
    /// before the next Update.
    /// </summary>
    public virtual void OnAddedToLevel(bool isUserSource)
    {
        SetCollidersEnabled(true);

        Animator.TrySetBool(Anim_WasSpawnedByRefresh, !isUserSource && !(Level.StepCount > 0));

        Animator.TrySetBool(Anim_IsUponFire, Grid.GetObjectAt<FireObject>(GridObject.Cell, null) != null);
        Animator.TrySetBool(Anim_IsUponWater, Grid.GetGroundMaterialAt(GridObject.Cell) != GroundMaterials.Ground);
        Animator.TrySetBool(Anim_IsUponDeepWater, Grid.GetGroundMaterialAt(GridObject.Cell) == GroundMaterials.DeepWater);
    }

    public virtual void OnRemovedFromLevel(Level level, bool isUserSource)
    {
        // Uses the same rule as WasSpawnedByRefresh; when true, OnDeletionUpdate skips the Destroy
        // trigger.
        WasRemovedByLevelLoad = !isUserSource && level.StepCount <= 0;

        SyncTransform(level);
        SetCollidersEnabled(false);
    }

    public virtual void OnPickedUp(Transform pickupTransform)
    {
        // Setting PickupTransform makes IsPickedUp true, so SyncTransform parents the item to it
        // and ShouldBeDestroyed stays false until OnDroppedOff clears it.
        PickupTransform = pickupTransform;
        Animator.TrySetTrigger(Anim_PickUpByUser);
        AudioManager.PlaySound(PrefabLibrary.Instance.PickupItemSfx, this);
    }

    public virtual void OnDroppedOff()
    {
        PickupTransform = null;
    }

    public virtual void SetIsSelected(bool isSelected)
    {
    }

    /// <summary>
    /// Needs SimulationType to have a public parameterless constructor; the variant index is copied
    /// onto the new object.
    /// </summary>
    public virtual GridObject CreateSimulationInstance(ItemVariant variant, VoxelGrid grid)
    {
        var gridObject = (GridObject)Activator.CreateInstance(SimulationType);
        gridObject.VariantId = variant.Id.VariantIndex;
        return gridObject;
    }

    public virtual void BeforeStep()
    { }

    public virtual void AfterStep()
    {
        if(Animator == false) Animator = GetComponentInChildren<Animator>();

        UseIntent useIntent = GridObject.UsedIntent;
        if (useIntent?.IntentState != Intent.States.Completed)
            useIntent = null;

        // For example, a completed use on step 4 fires StartUse, and if step 5 has none, StopUse
        // fires. StopUse is reset first so that no stop left pending from an earlier step is
        // consumed after the start.
        if (useIntent != null && !_isInUse)
        {
            _isInUse = true;
            Animator.TryResetTrigger(Anim_StopUse);
            Animator.TrySetTrigger(Anim_StartUse);
        }
        else if (useIntent == null && _isInUse)
        {
            _isInUse = false;

            Animator.TrySetTrigger(Anim_StopUse);
        }

        if (_isInUse)
        {
            // The target cell is the one in front of the user. The item's own grid is used if it
            // has one, otherwise the user's, and an out-of-range cell applies neither list.
            var user = useIntent.User;
            Vec3Int pos = user.Position + (Vec3Int)user.Transform.Forward;
            var grid = Grid ?? user.Grid;

            if (grid.IsInRange(pos))
            {
                if (grid.HasWaterAt(pos))
                {
                    foreach (var target in InWaterUseParams)
                        target.Apply();
                }
                else
                {
                    foreach (var target in OffWaterUseParams)
                        target.Apply();
                }
            }
        }
        
        if(GridObject.IsOnGrid)
            Animator.TrySetInteger(Anim_GridYPosition, GridObject.Position.Y);
            
        Animator.TrySetInteger(Anim_Variant, GridObject.VariantId);
    }
}

/// <summary>
/// Plays a transition when an item is pushed.
/// </summary>
[RequireComponent(typeof(GridObjectBehaviour))]
public class ItemPush : MonoBehaviour
{
    /// <summary>
    /// Both curves are evaluated at the level's TurnProgress. The XZ fraction is clamped, but the Y
    /// fraction is not, so Y values above 1 or below 0 carry the item past its end or start height.
    /// </summary>
    [SerializeField] AnimationCurve PushXZCurve = null;
    [SerializeField] AnimationCurve PushYCurve = null;

    GridObjectBehaviour _gridObjectBehaviour = null;
    private GridObject Item => _gridObjectBehaviour.GridObject;
    private Level Level => _gridObjectBehaviour.Level;

    void Start()
    {
        _gridObjectBehaviour = GetComponent<GridObjectBehaviour>();
    }

    void Update()
    {
        // Acts only while the item is in a level and has an issued push intent whose result is not
        // None; otherwise the position is left alone.
        if (Level == null || Item.FindIssuedIntent<BrivoRo.Animo.Intents.PushIntent>() is not BrivoRo.Animo.Intents.PushIntent intent || intent.Result == BrivoRo.Animo.Intents.PushIntent.Results.None)
        {
            return;
        }

        // Moves the item from the intent's origin to its current grid position, with horizontal
        // and vertical parts handled separately. At TurnProgress 0.5, with both curves returning
        // 0.5, it sits halfway across and halfway up or down.
        Vector3 from = Level.View.GridToWorldPosition(intent.OriginPosition);
        Vector3 to = Level.View.GridToWorldPosition(Item.Position);

        Vector3 toXZ = to;
        float toY = toXZ.y;
        toXZ.y = 0;

        Vector3 fromXZ = from;
        float fromY = fromXZ.y;
        fromXZ.y = 0;

        Vector3 pos = Vector3.Lerp(fromXZ, toXZ, PushXZCurve.Evaluate(Level.TurnProgress));
        pos.y = Mathf.LerpUnclamped(fromY, toY, PushYCurve.Evaluate(Level.TurnProgress));

        transform.position = pos;
    }
}
