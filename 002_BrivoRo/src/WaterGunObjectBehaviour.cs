/*
 * Water gun view. After each step it initializes the spray effect on first use, then plays it from
 * the gun's grid position to the simulation's end position when one exists. Each frame while the
 * spray plays, it re-aims it at that end position.
 */
using System;
using BrivoRo.Animo.Objects.WaterGun;
using UnityEngine;

public class WaterGunObjectBehaviour : HoldableObjectBehaviour
{
    [SerializeField]
    private ShootVFX WaterFX;


    public override Type SimulationType => typeof(WaterGunObject);

    public override void AfterStep()
    {
        if (!WaterFX.IsInitialized) WaterFX.Initialize(transform, Level);
        var waterGunObject = (WaterGunObject)GridObject;
        if (waterGunObject.EndPosition.HasValue)
        {
            WaterFX.Play(waterGunObject.Position, waterGunObject.EndPosition.Value);
        }
    }

    protected override void Update()
    {
        base.Update();
        if (!WaterFX.IsPlaying) return;
        var waterGunObject = (WaterGunObject)GridObject;
        if (waterGunObject.EndPosition.HasValue)
        {
            WaterFX.Update(waterGunObject.Position, waterGunObject.EndPosition.Value);
        }
    }
}
