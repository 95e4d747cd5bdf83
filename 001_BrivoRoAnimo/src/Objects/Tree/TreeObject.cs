/*
 * Defines the full-grown tree and its catalogue entry. TreeObject reacts when targeted by swapping
 * itself for a fruit-bearing tree, by removing itself, or by handing the intent to
 * FireObject.CatchFire. TreeInfo tells the rest of the simulation that the tree fills its cell, is
 * an obstacle, takes only the fire effect and transforms only into TypeIds.TreeWithFruits.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.TreeWithFruits;
using BrivoRo.Animo.Objects.WaterGun;

namespace BrivoRo.Animo.Objects.Tree
{
    /// <summary>
    /// A grown tree that fills its cell; watered, it bears fruits (a tree with fruits).
    /// </summary>
    public class TreeObject : GridObject
    {
        /// <summary>
        /// Water makes it bear fruits, an axe's slash chops it, a spray of fire sets it alight.
        /// </summary>
        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            switch (intent.OriginIntent)
            {
                case SprayWaterIntent:
                    // The new tree carries over VariantId so it keeps this tree's look, and the
                    // result is whatever TransformImmediate reports.
                    return TransformImmediate(new TreeWithFruitsObject { VariantId = VariantId });
                case SlashIntent:
                    DestroyImmediate();
                    return true;
                default:
                    // Every other intent, hits and projectiles included, is left to CatchFire to
                    // accept or refuse.
                    return FireObject.CatchFire(this, intent);
            }
        }
    }

    public record TreeInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Tree;
        public override Type Type => typeof(TreeObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        /// <summary>
        /// This is the one transform that OnTargeted can make.
        /// </summary>
        public override TypeIds[] TransformsInto => new[] { TypeIds.TreeWithFruits };
        public override ObjectGroup ObjectGroup => ObjectGroup.Obstacles;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 6;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new TreeObject();
    }
}
