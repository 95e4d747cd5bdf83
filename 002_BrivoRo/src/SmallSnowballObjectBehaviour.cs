/*
 * Small snowball view that reuses the projectile flight animation and exposes its grid object
 * typed as SmallSnowballObject.
 */
using System;
using BrivoRo.Animo.Objects.SmallSnowball;

public class SmallSnowballObjectBehaviour : ProjectileBehaviour
{
    public override Type SimulationType => typeof(SmallSnowballObject);
    public SmallSnowballObject Snowball => (SmallSnowballObject)GridObject;
}
