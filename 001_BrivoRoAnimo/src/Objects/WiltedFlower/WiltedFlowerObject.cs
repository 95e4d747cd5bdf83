/*
 * Declares the wilted flower, a holdable item. A spray of water turns it back into a FlowerObject,
 * and every other intent is passed to FireObject.CatchFire. WiltedFlowerInfo marks it as a
 * non-occupying Items object that burns and lists Flower as its only transform.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Objects.WaterGun;

namespace BrivoRo.Animo.Objects.WiltedFlower
{
    /// <summary>
    /// A wilted flower; watered where it lies, it turns back into a fresh flower.
    /// </summary>
    public class WiltedFlowerObject : HoldableObject
    {
        /// <summary>
        /// VariantId is copied so the revived flower keeps the wilted one's variant; hits and
        /// projectiles reach CatchFire too.
        /// </summary>
        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner) =>
            intent.OriginIntent is SprayWaterIntent
                ? TransformImmediate(new FlowerObject { VariantId = VariantId })
                : FireObject.CatchFire(this, intent);
    }

    public record WiltedFlowerInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.WiltedFlower;
        public override Type Type => typeof(WiltedFlowerObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => new[] { TypeIds.Flower };
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;
        /// <summary>
        /// Unlike the tree stages it is not an occupier, so it does not fill its cell.
        /// </summary>
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 1;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new WiltedFlowerObject();
    }
}
