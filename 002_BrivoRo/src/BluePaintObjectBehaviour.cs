/*
 * Links a view to BluePaintObject, with no behaviour beyond the base class.
 */
using System;
using BrivoRo.Animo.Objects.Paint;

public class BluePaintObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType { get => typeof(BluePaintObject); }
}
