/*
 * Links a view to DestructiblePropObject and relies entirely on the base class.
 */
using System;
using BrivoRo.Animo.Objects.DestructibleProp;

public class DestructibleItemBehaviour : GridObjectBehaviour
{
    public override Type SimulationType { get => typeof(DestructiblePropObject); }

}
