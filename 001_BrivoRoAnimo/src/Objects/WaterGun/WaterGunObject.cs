using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Flamethrower;

namespace BrivoRo.Animo.Objects.WaterGun
{
    /// <summary>
    /// A held sprayer, used step after step: each use sprays water (SprayWaterIntent) over the
    /// cells a flamethrower would reach, which puts fires out and waters plants there.
    /// </summary>
    public class WaterGunObject : HoldableObject
    {
        private Vec3Int? _endPosition;

        /// <summary>
        /// Where the spray of the last step ended, null when it was not used or sprayed nowhere.
        /// </summary>
        public Vec3Int? EndPosition => UsedIntent is { WasExecuted: true } ? _endPosition : null;

        public override bool IsUsedContinuously => true;

        protected internal override bool OnUsed(UseIntent intent, SimulationRunner runner)
        {
            var cells = new List<Vec2Int>();
            _endPosition = FlamethrowerObject.GetSprayCells(intent.User, cells);
            return runner.Issue(new SprayWaterIntent(this, intent.User, cells, intent)).DidSucceed;
        }
    }

    public record WaterGunInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.WaterGun;
        public override Type Type => typeof(WaterGunObject);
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
        public override GridObject CreateObject() => new WaterGunObject();
    }
}
