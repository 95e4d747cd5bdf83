using System.Collections.Generic;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo
{
    public partial class VoxelGrid
    {
        /// <summary>
        /// Sets a cell's floor height as TrySetFloorHeightImmediateAt does, and adds to events an
        /// OnDestroyedIntent for every object that the change destroyed (fell off, drowned).
        /// </summary>
        public bool TrySetFloorHeightAt(Vec2Int cell, int? floorHeight, List<Intent> events)
        {
            using var before = GetObjectsAt(cell).GetPooledCopy();
            if (!TrySetFloorHeightImmediateAt(cell, floorHeight)) return false;
            foreach (var obj in before.List)
                if (obj.IsDestroyed)
                    events?.Add(new OnDestroyedIntent(obj, null));
            return true;
        }

        /// <summary>
        /// Moves an object standing in a cell to another cell of the same grid, at its surface and
        /// with the given facing, without the CanPlace check, then applies the ground rules (into
        /// Air it falls and is destroyed). It stays registered, so nothing is created.
        /// </summary>
        internal void MoveImmediate(GridObject obj, Vec2Int cell, Directions direction)
        {
            if (!obj.IsInCell || obj.Grid != this) return;
            _cells[Index(obj.Cell)].Remove(obj);
            if (!IsInRange(cell))
            {
                obj.IsInCell = false;
                obj.SetTransform(new GridTransform(new Vec3Int(cell.X, obj.Position.Y, cell.Z), direction));
                obj.DestroyImmediate();
                return;
            }
            obj.SetTransform(new GridTransform(GetSurfacePosition(cell), direction));
            (_cells[Index(cell)] ??= new List<GridObject>()).Add(obj);
            ApplyGroundRules(obj);
        }

        /// <summary>
        /// True when no object of the cell stops the kind from entering it; unlike CanPlace, Air
        /// and out-of-range cells pass (the mover falls there).
        /// </summary>
        internal bool IsFreeFor(GridObject obj, Vec2Int cell)
        {
            if (!IsInRange(cell)) return true;
            foreach (var other in GetObjectsAt(cell))
                if (other != obj && !obj.Info.CanOverlap(other.TypeId))
                    return false;
            return true;
        }

        internal GridObject GetBlockerFor(GridObject obj, Vec2Int cell)
        {
            if (!IsInRange(cell)) return null;
            foreach (var other in GetObjectsAt(cell))
                if (other != obj && !obj.Info.CanOverlap(other.TypeId))
                    return other;
            return null;
        }
    }
}
