/*
 * Links a SnowPalObject simulation instance to its Unity object. It mirrors the state for the
 * inspector each frame, forwards each step to the animation after the base handling, and makes the
 * drop cell the new home.
 */
using System;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.SnowPal;
using UnityEngine;

public class SnowPalBehaviour : ActorBehaviour
{
    [ReadOnly, SerializeField] private SnowPalObject.States State;
    
    [Header("Prefab Settings")]
    public bool StartInert = true;

    public SnowPalAnimation Animation;
    public override Type SimulationType => typeof(SnowPalObject);
    public SnowPalObject SnowPal => (SnowPalObject)GridObject;
    public override Transform ItemAnchor => Animation.HeldItemAnchor;
    public override bool ReadyToSwapHeldItem => true;
    public override ActorAnimation ActorAnimation => Animation;

    protected override void Update()
    {
        base.Update();
        State = SnowPal.State;
    }

    public override void AfterStep()
    {
        base.AfterStep();
        Animation.AfterStep();
    }

    public override void OnDroppedOff()
    {
        // The home cell is set before the base drop handling runs.
        SnowPal.HomeCell = SnowPal.Cell;
        base.OnDroppedOff();
    }

    public override GridObject CreateSimulationInstance(ItemVariant variant, VoxelGrid grid)
    {
        var snowPal = (SnowPalObject)base.CreateSimulationInstance(variant, grid);
        // The prefab's StartInert setting decides whether a newly created instance starts inert.
        snowPal.IsInert = StartInert;
        return snowPal;
    }
}
