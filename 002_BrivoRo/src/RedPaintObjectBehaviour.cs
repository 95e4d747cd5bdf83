/*
 * Binds the red paint grid object's view to the RedPaintObject simulation type.
 */
using System;
using BrivoRo.Animo.Objects.Paint;

public class RedPaintObjectBehaviour : GridObjectBehaviour
{
    public override Type SimulationType => typeof(RedPaintObject);
}
