/*
 * Animates a held seed. Each step mirrors whether it was planted, and each frame flags a use
 * intent that was issued but failed.
 */
using System;
using UnityEngine;
using BrivoRo.Animo.Objects.FlowerSeed;
using BrivoRo.Animo.Intents;

public class FlowerSeedObjectBehaviour : HoldableObjectBehaviour
{
    public override Type SimulationType { get => typeof(FlowerSeedObject); }

    [AnimatorParameter][SerializeField] int Anim_WasPlanted;

    public override void AfterStep()
    {
        base.AfterStep();
        // The flag is set both ways every step, so it follows the simulation's WasPlanted value.
        Animator.TrySetBool(Anim_WasPlanted, ((FlowerSeedObject)GridObject).WasPlanted);
    }

    protected override void Update()
    {
        base.Update();

        UseIntent useIntent = GridObject.FindIssuedIntent<UseIntent>();
        Animator.TrySetBool(Anim_DidUseMiss, useIntent != null && !useIntent.DidSucceed);
    }
}
