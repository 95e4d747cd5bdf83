using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.SnowPal
{
    /// <summary>
    /// A snowpal throws the small snowball it holds in an arc at what stands in front of it; it
    /// breaks on what it hits.
    /// </summary>
    public class ThrowSmallSnowballIntent : ArcLaunchIntent
    {
        public ThrowSmallSnowballIntent(GridObject snowball, Actor thrower, Vec2Int direction, int maxDistance, Intent originIntent = null)
            : base(snowball, thrower, direction, maxDistance, originIntent) { }

        protected override bool BreaksOnHit => true;
    }
}
