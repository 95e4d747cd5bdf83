using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Flamethrower
{
    /// <summary>
    /// A held sprayer, used step after step: each use sprays fire (SprayFireIntent) over up to
    /// SprayRange cells in front of its user, which sets alight what takes fire there.
    /// </summary>
    public class FlamethrowerObject : HoldableObject
    {
        public const int SprayRange = 3;

        private Vec3Int? _endPosition;

        /// <summary>
        /// Where the spray of the last step ended, null when it was not used or sprayed nowhere.
        /// </summary>
        public Vec3Int? EndPosition => UsedIntent is { WasExecuted: true } ? _endPosition : null;

        public override bool IsUsedContinuously => true;

        protected internal override bool OnUsed(UseIntent intent, SimulationRunner runner)
        {
            var cells = new List<Vec2Int>();
            _endPosition = GetSprayCells(intent.User, cells);
            return runner.Issue(new SprayFireIntent(this, intent.User, cells, intent)).DidSucceed;
        }

        /// <summary>
        /// Adds the cells a spray from the user's front reaches: up to SprayRange, stopping before
        /// ground higher than the user and after a cell with an occupier. Returns where it ends.
        /// </summary>
        internal static Vec3Int? GetSprayCells(Actor user, List<Vec2Int> cells)
        {
            var grid = user.Grid;
            Vec3Int? end = null;
            var cell = user.Cell;
            for (var i = 0; i < SprayRange; i++)
            {
                cell += user.Transform.Forward;
                var floor = grid.GetFloorHeight(cell);
                if (!grid.IsInRange(cell) || floor > user.Position.Y) break;
                cells.Add(cell);
                end = new Vec3Int(cell.X, floor ?? user.Position.Y, cell.Z);
                if (grid.GetObjectAt(cell, it => it.Info.IsOccupier) != null) break;
            }
            return end;
        }
    }

    public record FlamethrowerInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Flamethrower;
        public override Type Type => typeof(FlamethrowerObject);
        public override TypeIds[] CreatesObjects => new[] { TypeIds.Fire };
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 1;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new FlamethrowerObject();
    }
}
