/*
 * Abstract actor animation base: camera and bubble anchors fall back to the object's own transform
 * when unassigned, and subclasses supply the animator, the drop check and the grid-offset
 * state-machine hooks.
 */
using UnityEngine;

public abstract class ActorAnimation : MonoBehaviour, IGridOffsetReceiver
{
    [SerializeField] protected Transform BubbleAnchor;
    [SerializeField] protected Transform FocalAnchor;

    public virtual Transform CameraAnchor => FocalAnchor ? FocalAnchor : transform;
    public virtual Transform BubblePivotAnchor => BubbleAnchor ? BubbleAnchor : transform;
    public abstract Animator MainAnimator { get; }
    public abstract void EnterSMB(GridOffsetSMB smb);
    public abstract void ExitSMB(GridOffsetSMB smb);
    public abstract bool CanDrop { get; }
}
