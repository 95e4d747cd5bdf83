/*
 * Plays a shoot effect from the flamethrower to the spray's end on each step where an end exists,
 * keeps the effect aimed each frame, and flags failed sprays for the animator.
 */
using System;
using UnityEngine;
using BrivoRo.Animo.Objects.Flamethrower;

public class FlamethrowerObjectBehaviour : HoldableObjectBehaviour
{
    public override Type SimulationType { get => typeof(FlamethrowerObject); }

    [SerializeField] ShootVFX FireFX;

    public override void AfterStep()
    {
        base.AfterStep();

        // The effect is set up on first use, after the base step.
        if (!FireFX.IsInitialized)
            FireFX.Initialize(transform, Level);

        var flamethrower = (FlamethrowerObject)GridObject;
        // No end position means there is no spray this step, so nothing is played.
        if (flamethrower.EndPosition != null)
        {
            FireFX.Play(flamethrower.Position, flamethrower.EndPosition.Value);
        }
    }

    protected override void Update()
    {
        base.Update();
        // Positions only need refreshing while the effect is playing; the miss flag follows every
        // spray, played or not.
        var flamethrower = (FlamethrowerObject)GridObject;
        if (FireFX.IsPlaying && flamethrower.EndPosition != null)
        {
            FireFX.Update(flamethrower.Position, flamethrower.EndPosition.Value);
        }

        var shootIntent = flamethrower.FindIssuedIntent<SprayFireIntent>();

        // A miss means a spray intent was issued but did not succeed.
        Animator.TrySetBool(Anim_DidUseMiss, shootIntent != null && !shootIntent.DidSucceed);
    }

}
