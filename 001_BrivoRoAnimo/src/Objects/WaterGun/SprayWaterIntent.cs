using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.WaterGun
{
    /// <summary>
    /// Water sprayed over cells in front of the user; the objects there react to it (OnTargeted
    /// with this as OriginIntent: fire goes out, plants are watered). SprayedObjects are the
    /// ones affected.
    /// </summary>
    public class SprayWaterIntent : HitIntent
    {
        public SprayWaterIntent(GridObject waterGun, Actor user, IEnumerable<Vec2Int> cells, Intent originIntent = null)
            : base(waterGun, user, cells, originIntent) { }

        public List<GridObject> SprayedObjects => HitObjects;
    }
}
