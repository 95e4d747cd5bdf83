using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Objects.SnowballHeap
{
    /// <summary>
    /// A heap of snow filling its cell: a character with free hands that interacts with it makes a
    /// small snowball in its hands (CreateHeldObjectIntent). It never runs out.
    /// </summary>
    public class SnowballHeapObject : GridObject
    {
        public override Intent CreateInteractIntent(CharacterObject user) =>
            user.HeldObject == null ? new CreateHeldObjectIntent(user, TypeIds.SmallSnowball) : null;
    }

    public record SnowballHeapInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.SnowballHeap;
        public override Type Type => typeof(SnowballHeapObject);
        public override TypeIds[] CreatesObjects => new[] { TypeIds.SmallSnowball };
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Obstacles;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => true;
        public override float UsePriority => 1;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new SnowballHeapObject();
    }
}
