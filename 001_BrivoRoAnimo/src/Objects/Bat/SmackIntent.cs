using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Bat
{
    /// <summary>
    /// A bat's swing at the cell in front of its user; what it struck are SmackedObjects.
    /// </summary>
    public class SmackIntent : HitIntent
    {
        public SmackIntent(GridObject bat, Actor user, Vec2Int cell, Intent originIntent = null)
            : base(bat, user, new[] { cell }, originIntent) { }

        public List<GridObject> SmackedObjects => HitObjects;
    }
}
