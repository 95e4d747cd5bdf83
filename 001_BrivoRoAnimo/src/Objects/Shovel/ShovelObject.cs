using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Shovel
{
    /// <summary>
    /// A held tool that digs away the top block of the cell in front of its user: the floor there
    /// goes down by one and what stands on it goes down too. A floor at height 0 cannot be dug.
    /// </summary>
    public class ShovelObject : HoldableObject
    {
        private Vec3Int _destroyedBlockPosition;

        /// <summary>
        /// Where the block dug away in the last step was, null when the last use dug nothing.
        /// </summary>
        public Vec3Int? DestroyedBlockPosition => UsedIntent is { DidSucceed: true } ? _destroyedBlockPosition : null;

        protected internal override bool OnUsed(UseIntent intent, SimulationRunner runner)
        {
            var cell = intent.User.Transform.FrontCell;
            if (Grid.GetFloorHeight(cell) is not { } height || height <= 0)
                return false;
            _destroyedBlockPosition = cell.WithY(height);
            return Grid.TrySetFloorHeightImmediateAt(cell, height - 1);
        }
    }

    public record ShovelInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Shovel;
        public override Type Type => typeof(ShovelObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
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
        public override GridObject CreateObject() => new ShovelObject();
    }
}
