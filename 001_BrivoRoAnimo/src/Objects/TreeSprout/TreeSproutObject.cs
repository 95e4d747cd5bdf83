using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Tree;
using BrivoRo.Animo.Objects.WaterGun;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Objects.TreeSprout
{
    /// <summary>
    /// A young tree grown from a planted fruit. It grows into a tree after StepsToGrow steps, or
    /// at once when watered.
    /// </summary>
    public class TreeSproutObject : GridObject
    {
        public const int StepsToGrow = 30;

        [JsonProperty]
        public int Age { get; private set; }

        private bool Grow() => TransformImmediate(new TreeObject { VariantId = VariantId });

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
