/*
 * Animates a crystal and raises a collected flag in its animator once a collect intent has been
 * issued for it.
 */
using System;
using BrivoRo.Animo.Objects.Crystal;

public class CrystalObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType { get => typeof(CrystalObject); }

    [AnimatorParameter] public int Anim_WasCollected;

    public override void AfterStep()
    {
        CollectCrystalIntent collectCrystalIntent =
            GridObject.FindIssuedIntent<CollectCrystalIntent>();

        // The flag is only ever set true here, and it is set before the base step runs.
        if (collectCrystalIntent != null)
            Animator.TrySetBool(Anim_WasCollected, true);

        base.AfterStep();
    }

}
