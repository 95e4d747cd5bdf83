using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Axe
{
    /// <summary>
    /// An axe's swing at the cell in front of its user; what it cut are SlashedObjects.
    /// </summary>
    public class SlashIntent : HitIntent
    {
        public SlashIntent(GridObject axe, Actor user, Vec2Int cell, Intent originIntent = null)
            : base(axe, user, new[] { cell }, originIntent) { }

        public List<GridObject> SlashedObjects => HitObjects;
    }
}
