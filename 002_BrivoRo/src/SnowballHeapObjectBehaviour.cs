/*
 * Snowball heap view that binds SnowballHeapObject and exposes the grid object cast to that type.
 */
using System;
using BrivoRo.Animo.Objects.SnowballHeap;

public class SnowballHeapObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(SnowballHeapObject);
    public SnowballHeapObject Snowball => (SnowballHeapObject)GridObject;
}
