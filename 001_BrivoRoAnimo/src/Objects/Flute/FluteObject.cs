using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Objects.SnowPal;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Objects.Flute
{
    /// <summary>
    /// A held instrument: played (used), it lulls the dogs and snowpals within Range cells of its
    /// user to sleep; each is aimed at with an OnTargetedIntent whose origin is the use. The use
    /// took effect when one of them fell asleep.
    /// </summary>
    public class FluteObject : HoldableObject
    {
        public const int Range = 3;

        protected internal override bool OnUsed(UseIntent intent, SimulationRunner runner)
        {
            var user = intent.User;
            if (!user.IsOnGrid) return false;
            var affected = false;
            using var listeners = user.Grid.Objects.GetPooledCopy(it =>
                it is DogObject or SnowPalObject && it.IsOnGrid && (it.Cell - user.Cell).ManhattanLength <= Range);
            foreach (var listener in listeners.List)
                affected |= runner.Issue(new OnTargetedIntent(listener, intent)).DidSucceed;
            return affected;
        }
    }

    public record FluteInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Flute;
        public override Type Type => typeof(FluteObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Items;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 1;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new FluteObject();
    }
}
