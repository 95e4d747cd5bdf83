/*
 * View for the shovel. After each simulation step it returns the block-destroyed effect to the
 * shovel. When the simulation reports a destroyed block, it reparents the effect to GridAnchor at
 * that block's world position and plays it. It plays a hit sound for any use intent not in Fail,
 * and each frame flags a miss for unsuccessful uses that did not fail.
 */
using System;
using FMODUnity;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Shovel;
using UnityEngine;

public class ShovelObjectBehaviour : HoldableObjectBehaviour
{
    [Tooltip("Played when the axe destroys a block.")] [SerializeField]
    private ParticleSystem blockDestroyedVFX;

    [field: SerializeField]
    private EventReference SFX_HitBlock;
    
    public override Type SimulationType => typeof(ShovelObject);

    public override void AfterStep()
    {
        base.AfterStep();
        // Runs first, so each step starts with the effect back under the shovel before it may be
        // moved again.
        Cleanup();
        var shovelObject = (ShovelObject)GridObject;
        if (shovelObject.DestroyedBlockPosition.HasValue)
        {
            var worldpos = Level.View.GridToWorldPosition(shovelObject.DestroyedBlockPosition.Value,
                GroundCoordinateTypes.Raw);
            blockDestroyedVFX.transform.SetParent(GridAnchor);
            blockDestroyedVFX.transform.position = worldpos;
            blockDestroyedVFX.Play();
        }
        if (GridObject.UsedIntent is UseIntent { IntentState: not Intent.States.Fail })
            AudioManager.PlaySound(SFX_HitBlock, this);

    }

    protected void Cleanup()
    {
        // This does not happen when the ParticleSystem is no longer simulated. So I thought it'd be prudent to add the check anyway.
        if (!blockDestroyedVFX.transform.parent.gameObject.activeSelf)
            return;

        blockDestroyedVFX.transform.parent = transform;
    }

    protected override void Update()
    {
        base.Update();

        Animator.TrySetBool(Anim_DidUseMiss,
            GridObject.UsedIntent is UseIntent
            {
                // Matches the sound rule above: a non-failed use that did not succeed counts as a
                // miss.
                DidSucceed: false, IntentState: not Intent.States.Fail
            });
    }
}
