using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Data
{
    /// <summary>
    /// How much a part of a level is shuffled at the start of a training episode: each thing shuffled,
    /// with probability Chance, by up to Amount. A level has one for its objects, its characters and
    /// its blocks.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public readonly struct Wiggle
    {
        [JsonConstructor]
        public Wiggle(float chance, int amount)
        {
            Chance = chance;
            Amount = amount;
        }

        [JsonProperty] public float Chance { get; }
        [JsonProperty] public int Amount { get; }

        /// <summary>
        /// Items move to a free cell of plain ground (no water, lava or void) at most Amount cells away.
        /// </summary>
        public void WiggleObjects(VoxelGrid grid, Random random = null)
        {
            using var objects = grid.Objects.GetPooledCopy(it => it.IsOnGrid && it.Info.ObjectGroup == ObjectGroup.Items);
            foreach (var obj in objects.List)
                TryMove(grid, obj, false, random ?? Random.Shared);
        }

        /// <summary>
        /// As WiggleObjects, for the characters, which also face a random way when they move.
        /// </summary>
        public void WiggleCharacters(VoxelGrid grid, Random random = null)
        {
            using var characters = grid.Characters.GetPooledCopy(it => it.IsOnGrid);
            foreach (var character in characters.List)
                TryMove(grid, character, true, random ?? Random.Shared);
        }

        /// <summary>
        /// Each cell with a floor rises or sinks by up to Amount (never below 0); its objects move with it.
        /// </summary>
        public void WiggleBlocks(VoxelGrid grid, Random random = null)
        {
            if (Amount <= 0 || Chance <= 0) return;
            random ??= Random.Shared;
            for (var x = 0; x < grid.Size.X; x++)
            {
                for (var z = 0; z < grid.Size.Z; z++)
                {
                    var cell = new Vec2Int(x, z);
                    if (grid.GetFloorHeight(cell) is not { } floor || random.NextDouble() >= Chance) continue;
                    var height = Math.Max(0, floor + random.Next(-Amount, Amount + 1));
                    if (height != floor) grid.TrySetFloorHeightImmediateAt(cell, height);
                }
            }
        }

        private void TryMove(VoxelGrid grid, GridObject obj, bool turn, Random random)
        {
            if (Amount <= 0 || random.NextDouble() >= Chance) return;
            using var _ = PooledList<Vec2Int>.Acquire(out var cells);
            foreach (var offset in GridUtils.IterateByDistance(Amount))
            {
                var cell = obj.Cell + offset;
                if (offset != Vec2Int.Zero && grid.CanPlace(obj, cell) && IsPlainGround(grid.GetGroundMaterialAt(cell)))
                    cells.Add(cell);
            }
            if (cells.Count == 0) return;

            var target = cells[random.Next(cells.Count)];
            var direction = turn ? (Directions)Vec2Int.UnitDirections[random.Next(4)] : obj.Direction;
            var original = obj.Transform;
            grid.RemoveFromGridImmediate(obj);
            if (!grid.PlaceOnImmediate(obj, new GridTransform(grid.GetSurfacePosition(target), direction)))
                grid.PlaceOnImmediate(obj, original);
        }

        private static bool IsPlainGround(GroundMaterials material) =>
            material is GroundMaterials.Empty or GroundMaterials.Ground or GroundMaterials.Grass;
    }
}
