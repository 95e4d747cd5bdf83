/*
 * Defines the blocking obstacle and its type record. The obstacle reacts only when it is targeted
 * by something whose origin is an axe slash, and then destroys itself at once. IsOccupier marks it
 * as filling its cell.
 */
using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Axe;

namespace BrivoRo.Animo.Objects.Obstacle
{
    /// <summary>
    /// Fills its cell so that nothing else stands there; an axe's slash clears it.
    /// </summary>
    public class ObstacleObject : GridObject
    {
        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            // Any other origin, such as a smack or a thrown object, returns false and leaves the
            // obstacle in place.
            if (intent.OriginIntent is not SlashIntent) return false;
            DestroyImmediate();
            return true;
        }
    }

    public record ObstacleInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Obstacle;
        public override Type Type => typeof(ObstacleObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Obstacles;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        /// <summary>
        /// It accepts no effects and has a burn amount of 0, and water of either depth does not
        /// destroy it.
        /// </summary>
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new ObstacleObject();
    }
}
