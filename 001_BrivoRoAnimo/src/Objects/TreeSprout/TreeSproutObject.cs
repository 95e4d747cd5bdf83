/*
 * Declares the sprout stage of a tree. TreeSproutObject gives SproutObject a step count and a
 * factory for the grown form, and TreeSproutInfo registers the sprout as a burnable obstacle that
 * transforms only into TypeIds.Tree.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Tree;

namespace BrivoRo.Animo.Objects.TreeSprout
{
    /// <summary>
    /// A young tree grown from a planted fruit. It grows into a tree after StepsToGrow steps, or
    /// at once when watered.
    /// </summary>
    public class TreeSproutObject : SproutObject
    {
        /// <summary>
        /// It is public so other code can read the growth time, and GrowthSteps returns it to the
        /// base class.
        /// </summary>
        public const int StepsToGrow = 30;

        protected override int GrowthSteps => StepsToGrow;

        /// <summary>
        /// The grown tree keeps the sprout's VariantId, which matches the single entry in
        /// TransformsInto.
        /// </summary>
        protected override GridObject CreateGrown() => new TreeObject { VariantId = VariantId };
    }

    public record TreeSproutInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.TreeSprout;
        public override Type Type => typeof(TreeSproutObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => new[] { TypeIds.Tree };
        public override ObjectGroup ObjectGroup => ObjectGroup.Obstacles;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 3;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new TreeSproutObject();
    }
}
