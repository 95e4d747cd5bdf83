/*
 * Binds the ball simulation type to the projectile view.
 */
using System;
using BrivoRo.Animo.Objects.Ball;

public class BallObjectBehaviour : ProjectileBehaviour
{
    public override Type SimulationType => typeof(BallObject);
    public BallObject Ball => (BallObject)GridObject;

}
