/*
 * Animates a large snowball rolling from OldPosition to TargetPosition, which are set from
 * outside, and applies the animator's root motion to its transform through AnimatorMoved. A roll
 * is attempted after each step and once more on removal, before the base removal syncs the
 * transform.
 */
using System;
using UnityEngine;
using BrivoRo.Animo.Objects.LargeSnowball;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Intents;
public class LargeSnowballObjectBehaviour : GridObjectBehaviour
{
    [SerializeField] LargeSnowballAnimation Animation;
    public Vec3Int TargetPosition { get; set; }
    public Vec3Int OldPosition { get; set; }
    
    public override Type SimulationType { get => typeof(LargeSnowballObject); }
    public LargeSnowballObject Snowball { get => (LargeSnowballObject)GridObject; }

    public override void OnRemovedFromLevel(Level level, bool isUserSource)
    {
        TryRoll();
        base.OnRemovedFromLevel(level, isUserSource);
        Animation.AnimatorMoved -= OnAnimatorMoved;
    }

    public override void AfterStep()
    {
        // Any issued push intent whose result is other than None fires MoveFail before the base
        // step.
        if (Snowball.FindIssuedIntent<PushIntent>() is { Result: not PushIntent.Results.None })
            Animation.Animator.TrySetTrigger(Animation.MoveFail);

        base.AfterStep();
        TryRoll();
    }

    public override void OnAddedToLevel(bool isUserSource)
    {
        base.OnAddedToLevel(isUserSource);
        Animation.AnimatorMoved += OnAnimatorMoved;
    }

    private void OnAnimatorMoved()
    {
        this.transform.position += Animation.Animator.deltaPosition;
        this.transform.rotation *= Animation.Animator.deltaRotation;
    }

    /// <summary>
    /// Faces the horizontal move and triggers a roll with its height change, or marks the snowball
    /// as pushed onto another if it was destroyed or transformed. For example, moving from (2,1,3)
    /// to (3,0,3) faces the +X grid direction with MoveY -1.
    /// </summary>
    void TryRoll()
    {
        if (TargetPosition.XZ == OldPosition.XZ)
            return;
            
        Vec3Int delta = TargetPosition - OldPosition;
        delta = delta.WithY(0);

        this.transform.forward = Level.View.GridToWorldDirection(delta.XZ.ToUnitDirection()).normalized;

        int dy = TargetPosition.Y - OldPosition.Y;

        if (Snowball.WasDestroyedOrTransformed)
        {
            Animation.Animator.TrySetBool(Animation.PushedOnSnowball, true);
        }
        else
        {
            Animation.Animator.TrySetInteger(Animation.MoveY, dy);
            Animation.Animator.TrySetTrigger(Animation.MoveForward);
        }
    }
}
