using System;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.TreeFruit
{
    /// <summary>
    /// A fruit that a tree with fruits drops. Used or put down in front of its holder, it is
    /// planted (PlantIntent) and turns into a tree sprout where the ground lets it grow.
    /// </summary>
    public class TreeFruitObject : PlantableObject
    {
        protected override TypeIds SproutType => TypeIds.TreeSprout;
    }

    public record TreeFruitInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.TreeFruit;
        public override Type Type => typeof(TreeFruitObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => new[] { TypeIds.TreeSprout };
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 2;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 1;
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new TreeFruitObject();
    }
}
