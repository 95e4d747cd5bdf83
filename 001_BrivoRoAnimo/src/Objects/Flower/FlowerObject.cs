using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.WiltedFlower;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Objects.Flower
{
    /// <summary>
    /// A flower that can be picked and given. Picked, it lasts StepsToWilt steps in its holder's
    /// hands and then wilts; an actor stepping on it tramples it, and it wilts at once.
    /// </summary>
    public class FlowerObject : HoldableObject
    {
        public const int StepsToWilt = 50;

        [JsonProperty]
        public int StepsBeforeFlowerWilts { get; private set; } = StepsToWilt;

        protected internal override void OnStepEnd(SimulationRunner runner)
        {
            if (IsBeingHeld && --StepsBeforeFlowerWilts <= 0) Wilt();
        }

        protected internal override void OnSteppedOn(GridObject walker, Intent intent, SimulationRunner runner)
        {
            if (walker is Actor) Wilt();
        }

        /// <summary>
        /// An axe's slash chops it; a spray of fire sets it alight.
        /// </summary>
        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            if (intent.OriginIntent is not SlashIntent) return FireObject.CatchFire(this, intent);
            DestroyImmediate();
            return true;
        }

        /// <summary>
        /// Turns into a wilted flower; a held flower does so in its holder's hands.
        /// </summary>
        private void Wilt()
        {
            var wilted = new WiltedFlowerObject { VariantId = VariantId };
            if (Holder is not { } holder)
            {
                TransformImmediate(wilted);
                return;
            }
            var grid = Grid;
            holder.ReleaseHeldObjectImmediate();
            if (grid.PlaceOnImmediate(this, holder.Transform) && TransformImmediate(wilted))
                holder.TryHoldImmediate(wilted);
            else
                holder.TryHoldImmediate(this);
        }
    }

    public record FlowerInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Flower;
        public override Type Type => typeof(FlowerObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => new[] { TypeIds.WiltedFlower };
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 2;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new FlowerObject();
    }
}
