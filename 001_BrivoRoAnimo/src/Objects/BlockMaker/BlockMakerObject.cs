using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.BlockMaker
{
    /// <summary>
    /// A held tool that makes a block in front of its user (MakeBlockIntent): the cell's floor rises
    /// by one, a cell without floor gets one at the user's level, and the block's top is ground
    /// (it covers water and lava). Nothing is made off the grid or where an occupier stands.
    /// </summary>
    public class BlockMakerObject : HoldableObject
    {
        protected internal override bool OnUsed(UseIntent intent, SimulationRunner runner) =>
            runner.Issue(new MakeBlockIntent(this, intent.User, intent.User.Transform.FrontCell, intent)).DidSucceed;

        protected internal override bool ExecuteKindIntent(KindIntent intent, SimulationRunner runner)
        {
            if (intent is not MakeBlockIntent make || !make.User.IsOnGrid) return false;
            var grid = make.User.Grid;
            var cell = make.Cell;
            if (!grid.IsInRange(cell) || grid.GetObjectAt(cell, it => it.Info.IsOccupier) != null) return false;

            if (grid.GetStoredMaterial(cell) is GroundMaterials.Water or GroundMaterials.DeepWater or GroundMaterials.Lava)
                grid.SetStoredMaterial(cell, GroundMaterials.Ground);
            return grid.TrySetFloorHeightImmediateAt(cell, grid.GetFloorHeight(cell) + 1 ?? make.User.Position.Y);
        }
    }

    public record BlockMakerInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.BlockMaker;
        public override Type Type => typeof(BlockMakerObject);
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
        public override GridObject CreateObject() => new BlockMakerObject();
    }
}
