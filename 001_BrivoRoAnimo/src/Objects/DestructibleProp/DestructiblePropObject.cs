using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Fire;

namespace BrivoRo.Animo.Objects.DestructibleProp
{
    /// <summary>
    /// A prop (a trash can) that fills its cell until a tool breaks it or fire burns it up.
    /// </summary>
    public class DestructiblePropObject : GridObject
    {
        /// <summary>
        /// An axe's slash chops it; a spray of fire sets it alight.
        /// </summary>
        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            if (intent.OriginIntent is not SlashIntent) return FireObject.CatchFire(this, intent);
            DestroyImmediate();
            return true;
        }
    }

    public record DestructiblePropInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.DestructibleProp;
        public override Type Type => typeof(DestructiblePropObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Obstacles;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 4;
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new DestructiblePropObject();
    }
}
