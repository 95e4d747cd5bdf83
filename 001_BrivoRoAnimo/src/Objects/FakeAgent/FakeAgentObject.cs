using System;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.FakeAgent
{
    /// <summary>
    /// The catalogue entry of an Autonimo driven by a heuristic: placing it puts a CharacterObject
    /// in its place (FakeAgentObjectBehaviour.CreateSimulationInstance), so it fills a cell as a
    /// character would.
    /// </summary>
    public class FakeAgentObject : GridObject
    {
    }

    public record FakeAgentInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.FakeAgent;
        public override Type Type => typeof(FakeAgentObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => new[] { TypeIds.Character };
        public override ObjectGroup ObjectGroup => ObjectGroup.Actors;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => false;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new FakeAgentObject();
    }
}
