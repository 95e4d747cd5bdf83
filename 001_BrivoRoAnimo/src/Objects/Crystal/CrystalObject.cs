using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Objects.Crystal
{
    /// <summary>
    /// Collected (CollectCrystalIntent) by the actor that steps onto it or the character that
    /// interacts with it; it lies in its cell without filling it.
    /// </summary>
    public class CrystalObject : GridObject
    {
        protected internal override void OnSteppedOn(GridObject walker, Intent intent, SimulationRunner runner)
        {
            if (walker is Actor collector)
                runner.Issue(new CollectCrystalIntent(this, collector, intent));
        }

        /// <summary>
        /// A character facing the crystal collects it by interacting, without stepping onto it.
        /// </summary>
        public override Intent CreateInteractIntent(CharacterObject user) => new CollectCrystalIntent(this, user, null);
    }

    public record CrystalInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Crystal;
        public override Type Type => typeof(CrystalObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;

        /// <summary>
        /// Crystals stay where they are put, in water and lava too.
        /// </summary>
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new CrystalObject();
    }
}
