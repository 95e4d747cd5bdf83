using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    public static class GridUtils
    {
        private static readonly Dictionary<int, Vec2Int[]> OffsetsByRadius = new Dictionary<int, Vec2Int[]>();

        /// <summary>
        /// The offsets within maxDistance of the origin, nearest first: (0,0), then the four
        /// neighbours, then the diagonals, and so on. Offsets at equal distance keep a fixed order.
        /// </summary>
        public static IEnumerable<Vec2Int> IterateByDistance(float maxDistance)
        {
            if (maxDistance < 0) return Array.Empty<Vec2Int>();
            var radius = (int)MathF.Floor(maxDistance);
            Vec2Int[] offsets;
            lock (OffsetsByRadius)
            {
                if (!OffsetsByRadius.TryGetValue(radius, out offsets))
                {
                    offsets = Enumerable.Range(-radius, 2 * radius + 1)
                        .SelectMany(x => Enumerable.Range(-radius, 2 * radius + 1), (x, z) => new Vec2Int(x, z))
                        .OrderBy(it => it.X * it.X + it.Z * it.Z).ThenBy(it => it.Z).ThenBy(it => it.X)
                        .ToArray();
                    OffsetsByRadius[radius] = offsets;
                }
            }
            return offsets.Where(it => it.Magnitude <= maxDistance);
        }

        public static Vec3Int ToSurface(this Vec2Int cell, VoxelGrid grid) => grid.GetSurfacePosition(cell);

        public static GridTransform ToSurfaceTransform(this Vec2Int cell, VoxelGrid grid) => new GridTransform(grid.GetSurfacePosition(cell));

        public static Vec3Int WithY(this Vec2Int cell, int y) => new Vec3Int(cell.X, y, cell.Z);

        /// <summary>
        /// Adds to result up to adjacentCount of the four cells next to position where the kind can
        /// be placed, in the order Forward, Right, Back, Left; returns how many were added.
        /// </summary>
        public static int GetAdjacentPositionsForObject(VoxelGrid grid, Vec3Int position, int adjacentCount, TypeIds typeId, List<Vec2Int> result)
        {
            var added = 0;
            foreach (var direction in Vec2Int.UnitDirections)
            {
                if (added >= adjacentCount) break;
                var cell = position.XZ + direction;
                if (!grid.CanPlace(typeId, cell)) continue;
                result.Add(cell);
                added++;
            }
            return added;
        }
    }
}
