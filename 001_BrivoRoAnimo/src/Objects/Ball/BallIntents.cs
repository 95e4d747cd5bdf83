using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Ball
{
    /// <summary>
    /// A ball thrown by its holder in an arc.
    /// </summary>
    public class ThrowBallIntent : ArcLaunchIntent
    {
        public ThrowBallIntent(GridObject ball, Actor thrower, Vec2Int direction, int maxDistance, Intent originIntent = null)
            : base(ball, thrower, direction, maxDistance, originIntent) { }
    }

    /// <summary>
    /// A ball kicked along the ground by an actor walking into it (OriginIntent is the walk).
    /// </summary>
    public class KickBallIntent : BallRollIntent
    {
        public KickBallIntent(GridObject ball, Actor kicker, Vec2Int direction, int maxDistance, Intent originIntent = null)
            : base(ball, kicker, direction, maxDistance, originIntent) { }
    }
}
