using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Flower;

namespace BrivoRo.Animo.Objects.FlowerSprout
{
    /// <summary>
    /// A young flower grown from a planted seed; it does not fill its cell. It grows into a flower
    /// after StepsToGrow steps, or at once when watered.
    /// </summary>
    public class FlowerSproutObject : SproutObject
    {
        public const int StepsToGrow = 15;

        protected override int GrowthSteps => StepsToGrow;

        protected override GridObject CreateGrown() => new FlowerObject { VariantId = VariantId };
    }

    public record FlowerSproutInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.FlowerSprout;
        public override Type Type => typeof(FlowerSproutObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => new[] { TypeIds.Flower };
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 2;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new FlowerSproutObject();
    }
}
