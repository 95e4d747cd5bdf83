/*
 * Links a view to FlowerSproutObject with only the base class behaviour.
 */
using System;
using BrivoRo.Animo.Objects.FlowerSprout;

public class FlowerSproutObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType { get => typeof(FlowerSproutObject); }

}
