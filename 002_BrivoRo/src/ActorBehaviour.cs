/*
 * Unity view component for an actor on the grid. It casts the shared grid object to Actor, uses
 * the animation's bubble and camera anchors when they are set, and falls back to the base anchors
 * otherwise.
 */
using BrivoRo.Animo;
using UnityEngine;

/// <summary>
/// Represents something that moves and performs actions on the grid.
/// </summary>
public abstract class ActorBehaviour : GridObjectBehaviour
{
    public Actor Actor => (Actor) GridObject;

    /// <summary>
    /// The conditional relies on Unity's object-to-bool test, so a missing or destroyed anchor
    /// falls back to the base anchor.
    /// </summary>
    public override Transform BubblePivotAnchor => ActorAnimation.BubblePivotAnchor
        ? ActorAnimation.BubblePivotAnchor
        : base.BubblePivotAnchor;

    public override Transform CameraPivotAnchor => ActorAnimation.CameraAnchor
        ? ActorAnimation.CameraAnchor
        : base.CameraPivotAnchor;

    public HoldableObjectBehaviour HeldItemBehaviour;

    public abstract Transform ItemAnchor { get; }
    public abstract bool ReadyToSwapHeldItem { get; }
    public abstract ActorAnimation ActorAnimation { get; }

    protected override void Start()
    {
        // The animator is taken from the subclass's animation before base.Start, so it is already
        // set when base.Start runs.
        Animator = ActorAnimation.MainAnimator;
        base.Start();
    }
}
