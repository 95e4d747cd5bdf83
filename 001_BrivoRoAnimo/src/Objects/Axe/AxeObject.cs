using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.Axe
{
    /// <summary>
    /// A held tool: each use swings at the cell in front of the user (SlashIntent); what stands
    /// there reacts as its kind does (trees and props are chopped, a ball is knocked away).
    /// </summary>
    public class AxeObject : HoldableObject
    {
        protected internal override bool OnUsed(UseIntent intent, SimulationRunner runner) =>
            runner.Issue(new SlashIntent(this, intent.User, intent.User.Transform.FrontCell, intent)).DidSucceed;
    }

    public record AxeInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Axe;
        public override Type Type => typeof(AxeObject);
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
        public override GridObject CreateObject() => new AxeObject();
    }
}
