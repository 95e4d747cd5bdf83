using UnityEngine;
using Actor = BrivoRo.Animo.Actor;

/// <summary>
/// Represents an object that can be held by an actor.
/// </summary>
public abstract class HoldableObjectBehaviour : GridObjectBehaviour
{
    public BrivoRo.Animo.HoldableObject HoldableObject => (BrivoRo.Animo.HoldableObject) GridObject;
    public ActorBehaviour TargetHolder;
    public ActorBehaviour CurrentHolder;

    /// <summary>
    /// The simulation's holder is the source of truth; the shown holder only follows once both
    /// actors are ready to swap.
    /// </summary>
    protected override void Update()
    {
        var targetHolder = TargetHolder != null ? TargetHolder.Actor : null;
        // Ensure our behaviour holder matches simulation
        if (targetHolder != HoldableObject.Holder)
            TargetHolder = FindHolder(HoldableObject.Holder);
        
        // Swap holder after behaviour decides it's ready
        UpdateHolder();

        base.Update();
    }
    
    /// <summary>
    /// While held, the item is parented to the holder's anchor and reset to its local origin,
    /// ignoring the level position.
    /// </summary>
    public override void SyncTransform(Level level)
    {
        if(CurrentHolder != null)
        {
            CurrentHolder.HeldItemBehaviour = this;

            var t = transform;
            t.SetParent(CurrentHolder.ItemAnchor);
            t.localRotation = Quaternion.identity;
            t.localPosition = Vector3.zero;
            t.localScale = Vector3.one;
        }
        else
        {
            base.SyncTransform(level);
        }
    }

    private void UpdateHolder()
    {
        // A swap waits until both the old and the new holder are ready, so the item can't leave a
        // hand mid-animation.
        if (CurrentHolder == TargetHolder) 
            return;
        
        if(CurrentHolder != null && !CurrentHolder.ReadyToSwapHeldItem) 
            return;
        if(TargetHolder != null && !TargetHolder.ReadyToSwapHeldItem) 
            return;
            
        var oldHolder = CurrentHolder;
        CurrentHolder = TargetHolder;
            

        // Ensure the holder's item behaviour is consistent between them
        if (oldHolder != null && oldHolder.HeldItemBehaviour == this)
            oldHolder.HeldItemBehaviour = null;

        // Parent holder usually has the correct level
        if (oldHolder?.Level != null && Level == null)
            SyncTransform(oldHolder.Level);
    }

    /// <summary>
    /// Looks up the holder's behaviour in this level first, then checks whether it is the actor
    /// being dragged in the level editor. Null if neither.
    /// </summary>
    private ActorBehaviour FindHolder(Actor targetSimObject)
    {
        if (targetSimObject == null)
            return null;
        
        // Can find holder from scene?
        var holder = Level?.Controller.GetObjectBehaviour<ActorBehaviour>(targetSimObject);
        if (holder != null) 
            return holder;
            
        // OR, the object is in our scene, and it's currently being dragged
        if (LevelEditor.Instance?.Dragger?.DraggedObjectBehaviour is ActorBehaviour draggedObjectBehaviour 
            && draggedObjectBehaviour.GridObject == targetSimObject)
            return draggedObjectBehaviour;

        return null;
    }
}
