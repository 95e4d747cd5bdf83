using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Fire;

namespace BrivoRo.Animo.Objects.Torch
{
    /// <summary>
    /// A torch post that fills its cell. Fire takes to it (a spray of fire or a fire next to it)
    /// and never burns it up, so once lit it stays lit and keeps spreading until water puts it out.
    /// </summary>
    public class TorchObject : GridObject
    {
        /// <summary>
        /// The fire burning on the torch's cell, null when it is not lit.
        /// </summary>
        public FireObject Fire => IsOnGrid ? Grid.GetObjectAt<FireObject>(Cell) : null;

        public bool IsLit => Fire != null;

        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner) => FireObject.CatchFire(this, intent);
    }

    public record TorchInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Torch;
        public override Type Type => typeof(TorchObject);
        public override TypeIds[] CreatesObjects => new[] { TypeIds.Fire };
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Obstacles;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => false;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => effect == Effects.Fire;
        public override GridObject CreateObject() => new TorchObject();
    }
}
