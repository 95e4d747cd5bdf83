using System;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.FlowerSeed
{
    /// <summary>
    /// A flower seed. Used or put down in front of its holder, it is planted (PlantIntent) and
    /// turns into a flower sprout where the ground lets it grow.
    /// </summary>
    public class FlowerSeedObject : PlantableObject
    {
        protected override TypeIds SproutType => TypeIds.FlowerSprout;
    }

    public record FlowerSeedInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.FlowerSeed;
        public override Type Type => typeof(FlowerSeedObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => new[] { TypeIds.FlowerSprout };
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 1;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 1;
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new FlowerSeedObject();
    }
}
