using System;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Objects.QuestMarker
{
    /// <summary>
    /// Marks the cell where a character is placed to take part in a quest. It fills the cell as a
    /// medium, so anything shares it, and agents do not perceive it.
    /// </summary>
    public class QuestMarkerObject : GridObject
    {
    }

    public record QuestMarkerInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.QuestMarker;
        public override Type Type => typeof(QuestMarkerObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Mediums;
        public override bool IsPerceivable => false;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => false;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new QuestMarkerObject();
    }
}
