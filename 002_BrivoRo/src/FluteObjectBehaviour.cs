/*
 * Links a holdable view to FluteObject with no extra behaviour.
 */
using System;
using BrivoRo.Animo.Objects.Flute;

public class FluteObjectBehaviour : HoldableObjectBehaviour
{
    public override Type SimulationType { get => typeof(FluteObject); }
}
