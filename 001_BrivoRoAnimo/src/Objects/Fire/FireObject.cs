using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Flamethrower;
using BrivoRo.Animo.Objects.WaterGun;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Objects.Fire
{
    /// <summary>
    /// Fire filling a cell. At the end of each step it burns the object of its cell that takes
    /// fire: it grows to full intensity, and a destructible object with a MaximumBurnAmount is
    /// destroyed once it has burned that many steps. At full intensity it spreads to the four
    /// neighbouring cells that hold something that takes fire. Without fuel it dies down one
    /// intensity per step and goes out. Water puts it out.
    /// </summary>
    public class FireObject : GridObject
    {
        public const int MaximumIntensity = 3;

        [JsonProperty]
        public int Intensity { get; private set; } = MaximumIntensity;

        /// <summary>
        /// The steps the current fuel has burned.
        /// </summary>
        [JsonProperty]
        public int BurnAmount { get; private set; }

        public float NormalizedIntensity => (float)Intensity / MaximumIntensity;

        /// <summary>
        /// The object of this fire's cell that takes fire, null when it burns without fuel.
        /// </summary>
        private GridObject BurningObject =>
            IsOnGrid ? Grid.GetObjectAt(Cell, it => it != this && it.Info.CanReceiveEffect(Effects.Fire)) : null;

        /// <summary>
        /// Sets fire to a cell that holds something that takes fire and has no fire yet; returns the
        /// new fire, or null when nothing caught fire.
        /// </summary>
        public static FireObject TryIgnite(VoxelGrid grid, Vec2Int cell)
        {
            if (!grid.CanPlace(TypeIds.Fire, cell) || grid.GetObjectAt(cell, it => it.Info.CanReceiveEffect(Effects.Fire)) == null)
                return null;
            var fire = new FireObject { Intensity = 1 };
            return grid.PlaceOnImmediate(fire, cell) && fire.IsOnGrid ? fire : null;
        }

        /// <summary>
        /// How a kind that takes fire answers a hit: a spray of fire sets its cell alight.
        /// </summary>
        public static bool CatchFire(GridObject target, OnTargetedIntent intent) =>
            intent.OriginIntent is SprayFireIntent && target.IsOnGrid && TryIgnite(target.Grid, target.Cell) != null;

        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            if (intent.OriginIntent is not SprayWaterIntent) return false;
            DestroyImmediate();
            return true;
        }

        protected internal override void OnStepEnd(SimulationRunner runner)
        {
            var fuel = BurningObject;
            if (fuel == null)
            {
                if (--Intensity <= 0) DestroyImmediate();
                return;
            }

            Intensity = Math.Min(Intensity + 1, MaximumIntensity);
            if (Intensity == MaximumIntensity)
                foreach (var direction in Vec2Int.UnitDirections)
                    TryIgnite(Grid, Cell + direction);

            if (fuel.Info.IsDestructible && fuel.Info.MaximumBurnAmount > 0 && ++BurnAmount >= fuel.Info.MaximumBurnAmount)
            {
                fuel.DestroyImmediate();
                BurnAmount = 0;
            }
        }
    }

    public record FireInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Fire;
        public override Type Type => typeof(FireObject);
        public override TypeIds[] CreatesObjects => new[] { TypeIds.Fire };
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Mediums;
        public override bool IsOccupier => false;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => true;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new FireObject();
    }
}
