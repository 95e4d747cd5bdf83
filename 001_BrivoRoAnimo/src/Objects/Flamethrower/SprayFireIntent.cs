using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Flamethrower
{
    /// <summary>
    /// Fire sprayed over cells in front of the user; the objects there that can burn react to
    /// it (OnTargeted with this as OriginIntent). BurnedObjects are the ones that caught fire.
    /// </summary>
    public class SprayFireIntent : HitIntent
    {
        public SprayFireIntent(GridObject flamethrower, Actor user, IEnumerable<Vec2Int> cells, Intent originIntent = null)
            : base(flamethrower, user, cells, originIntent) { }

        public List<GridObject> BurnedObjects => HitObjects;
    }
}
