using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// Whether a cell is one the search looks for.
    /// </summary>
    public delegate bool CellCondition(VoxelGrid grid, Vec2Int cell);

    /// <summary>
    /// Whether a walker can go from one cell to the next (a neighbour).
    /// </summary>
    public delegate bool TraversalCheck(VoxelGrid grid, Vec2Int from, Vec2Int to);

    public static class BreadthSearch
    {
        /// <summary>
        /// Walks breadth-first from start through neighbouring cells of the grid that canTraverse
        /// allows, and returns the first reached cell (start included) at least minDistance from
        /// start that meets the condition; null when none is reachable.
        /// </summary>
        public static Vec2Int? GetAccessibleCell(VoxelGrid grid, Vec2Int start, CellCondition condition, float minDistance, TraversalCheck canTraverse)
        {
            using var visitedLease = PooledSet<Vec2Int>.Acquire(out var visited);
            using var frontierLease = PooledList<Vec2Int>.Acquire(out var frontier);
            visited.Add(start);
            frontier.Add(start);

            for (var i = 0; i < frontier.Count; i++)
            {
                var cell = frontier[i];
                if (cell.DistanceTo(start) >= minDistance && condition(grid, cell))
                    return cell;

                foreach (var direction in Vec2Int.UnitDirections)
                {
                    var next = cell + direction;
                    if (!grid.IsInRange(next) || visited.Contains(next) || !canTraverse(grid, cell, next))
                        continue;
                    visited.Add(next);
                    frontier.Add(next);
                }
            }
            return null;
        }
    }
}
