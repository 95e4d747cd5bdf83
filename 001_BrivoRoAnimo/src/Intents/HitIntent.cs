using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// An item (the Source) used by an actor strikes the objects of some cells (a slash, a smack,
    /// a spray): each object there is aimed at with an OnTargetedIntent and reacts as its kind
    /// does (GridObject.OnTargeted, which can tell the hit by OriginIntent's type). The hit
    /// took effect when one of them was affected; those are HitObjects.
    /// </summary>
    public abstract class HitIntent : Intent
    {
        private readonly List<Vec2Int> _cells;

        protected HitIntent(GridObject item, Actor user, IEnumerable<Vec2Int> cells, Intent originIntent = null)
            : base(item, originIntent, user)
        {
            User = user;
            _cells = new List<Vec2Int>(cells);
        }

        public Actor User { get; }
        public List<GridObject> HitObjects { get; } = new List<GridObject>();

        /// <summary>
        /// The first object aimed at, affected or not.
        /// </summary>
        public GridObject UseTarget { get; private set; }

        protected override bool Execute(SimulationRunner runner)
        {
            var grid = Grid;
            foreach (var cell in _cells)
            {
                using var targets = grid.GetObjectsAt(cell).GetPooledCopy(it => it != User && it != Source);
                foreach (var target in targets.List)
                {
                    if (target.WasDestroyedOrTransformed) continue;
                    UseTarget ??= target;
                    if (runner.Issue(new OnTargetedIntent(target, this)).DidSucceed)
                        HitObjects.Add(target);
                }
            }
            return HitObjects.Count > 0;
        }
    }
}
