using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Objects.WaterGun;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Objects.FlowerSprout
{
    /// <summary>
    /// A young flower grown from a planted seed; it does not fill its cell. It grows into a flower
    /// after StepsToGrow steps, or at once when watered.
    /// </summary>
    public class FlowerSproutObject : GridObject
    {
        public const int StepsToGrow = 15;

        [JsonProperty]
        public int Age { get; private set; }

        private bool Grow() => TransformImmediate(new FlowerObject { VariantId = VariantId });

        /// <summary>
        /// Water makes it grow at once, an axe's slash chops it, a spray of fire sets it alight.
        /// </summary>
        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            switch (intent.OriginIntent)
            {
                case SprayWaterIntent:
                    return Grow();
                case SlashIntent:
                    DestroyImmediate();
                    return true;
                default:
                    return FireObject.CatchFire(this, intent);
            }
        }

        protected internal override void OnStepEnd(SimulationRunner runner)
        {
            if (++Age >= StepsToGrow) Grow();
        }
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
