using System;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.NpcObstacle
{
    /// <summary>
    /// Keeps a cell free for a non-player character's scenery: it fills the cell like an obstacle,
    /// but no tool or fire clears it. It is only shown in dev mode.
    /// </summary>
    public class NpcObstacleObject : GridObject
    {
    }

    public record NpcObstacleInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.NpcObstacle;
        public override Type Type => typeof(NpcObstacleObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Obstacles;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => false;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new NpcObstacleObject();
    }
}
