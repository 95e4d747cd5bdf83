using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Fire;

namespace BrivoRo.Animo.Objects.Salamander
{
    /// <summary>
    /// A fire creature that fills its cell. Fire takes to it but never burns it up, so a fire
    /// on its cell keeps burning and spreading until water puts it out.
    /// </summary>
    public class SalamanderObject : GridObject
    {
        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner) => FireObject.CatchFire(this, intent);
    }

    public record SalamanderInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Salamander;
        public override Type Type => typeof(SalamanderObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Actors;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => false;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new SalamanderObject();
    }
}
