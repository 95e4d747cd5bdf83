using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using Newtonsoft.Json;

namespace BrivoRo.Animo
{
    /// <summary>
    /// Anything that lives on a VoxelGrid. Each concrete kind has one ObjectInfo record (found by
    /// ObjectRegistry) and a parameterless constructor. Fields marked [JsonProperty] are saved with
    /// the grid. The class is partial so the simulation step can add its per-step state in its own
    /// file.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class GridObject
    {
        private ObjectInfo _info;
        private GridTransform _transform = new GridTransform(Vec3Int.Zero);

        [JsonProperty]
        public Guid InstanceId { get; private set; } = Guid.NewGuid();

        [JsonProperty]
        public int VariantId { get; set; }

        /// <summary>
        /// The grid the object belongs to: set while it stands in a cell or is held by an actor of
        /// that grid, null otherwise.
        /// </summary>
        public VoxelGrid Grid { get; internal set; }

        /// <summary>
        /// True while the object stands in a cell; a held object belongs to a grid but is not on it.
        /// </summary>
        public bool IsOnGrid => Grid != null && IsInCell;

        internal bool IsInCell { get; set; }

        /// <summary>
        /// The last transform the object had on a grid; it is kept after removal or destruction.
        /// </summary>
        public virtual GridTransform Transform => _transform;

        [JsonProperty(nameof(Transform))]
        private GridTransform SavedTransform
        {
            get => _transform;
            set => _transform = value;
        }

        public Vec2Int Cell => Transform.Cell;
        public Vec3Int Position => Transform.Position;
        public Directions Direction => Transform.Direction;

        public ObjectInfo Info => _info ??= ObjectRegistry.GetInfo(GetType());
        public TypeIds TypeId => Info.TypeId;

        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// The object that replaced this one when it transformed, for example a seed into a sprout.
        /// </summary>
        public GridObject TransformedInto { get; private set; }

        public bool WasDestroyedOrTransformed => IsDestroyed || TransformedInto != null;

        /// <summary>
        /// True when another object that steps on objects (an actor) shares this object's cell.
        /// </summary>
        public bool IsStoodUpon
        {
            get
            {
                if (!IsOnGrid) return false;
                foreach (var other in Grid.GetObjectsAt(Cell))
                    if (other != this && other.Info.CanStepOnObjects)
                        return true;
                return false;
            }
        }

        internal void SetTransform(GridTransform transform) => _transform = transform;

        /// <summary>
        /// The objects carried by this one (for example an actor's held object), not recursive.
        /// </summary>
        protected virtual void GetSubObjects(List<GridObject> subObjects) { }

        /// <summary>
        /// Adds every object carried by this one, and what those carry, to the list; not this one.
        /// </summary>
        public void GetSubObjectsRecursive(List<GridObject> subObjects)
        {
            var start = subObjects.Count;
            GetSubObjects(subObjects);
            for (var i = start; i < subObjects.Count; i++)
                subObjects[i].GetSubObjects(subObjects);
        }

        /// <summary>
        /// Takes the object off its grid (or out of its holder's hands) and marks it destroyed, with
        /// everything it carries. The transform is kept so callers can still read where it was.
        /// </summary>
        public void DestroyImmediate()
        {
            if (IsDestroyed) return;
            var subObjects = new List<GridObject>();
            GetSubObjects(subObjects);
            var runner = Grid?.SimulationRunner;
            Detach();
            IsDestroyed = true;
            runner?.OnObjectDestroyed(this);
            foreach (var subObject in subObjects)
                subObject.DestroyImmediate();
        }

        /// <summary>
        /// Replaces this object by another in the same cell and facing; this one is then transformed
        /// and off the grid. Fails when this object is not on a grid or the other already is.
        /// </summary>
        public bool TransformImmediate(GridObject into)
        {
            if (!IsOnGrid || WasDestroyedOrTransformed || into == null || into.Grid != null || into.WasDestroyedOrTransformed)
                return false;

            var grid = Grid;
            var transform = Transform;
            grid.RemoveFromGridImmediate(this);
            TransformedInto = into;
            grid.AddImmediate(into, transform);
            return true;
        }

        public void RotateImmediate(Vec2Int direction) => _transform = _transform.WithDirection(direction);

        /// <summary>
        /// Turns to face a unit direction; any other vector (zero included) leaves the facing as it
        /// is and returns false.
        /// </summary>
        public bool TryRotateImmediate(Vec2Int direction)
        {
            if (direction.ManhattanLength != 1) return false;
            RotateImmediate(direction);
            return true;
        }

        internal void Detach()
        {
            if (this is HoldableObject { Holder: { } holder })
                holder.ReleaseHeldObjectImmediate();
            Grid?.RemoveFromGridImmediate(this);
        }

        public override string ToString() => $"{GetType().Name} {InstanceId} ({Transform})";
    }
}
