using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Tools;
using Newtonsoft.Json;

namespace BrivoRo.Animo
{
    /// <summary>
    /// The level's terrain and objects. Each cell of the X by Z ground has a floor height (null: no
    /// floor) and a ground material, and holds the objects standing in it at that height. Objects
    /// share a cell only where their ObjectInfo.CanOverlap allows it. The grid owns the
    /// SimulationRunner that steps it. Partial, so the simulation step can add its operations.
    /// </summary>
    [JsonConverter(typeof(VoxelGridConverter))]
    public partial class VoxelGrid
    {
        private static readonly GridObject[] NoObjects = Array.Empty<GridObject>();

        private readonly int?[] _floors;
        private readonly GroundMaterials[] _materials;
        private readonly List<GridObject>[] _cells;
        private readonly List<GridObject> _objects = new List<GridObject>();
        private readonly List<CharacterObject> _characters = new List<CharacterObject>();
        private readonly Dictionary<Guid, GridObject> _objectsById = new Dictionary<Guid, GridObject>();

        public VoxelGrid(Vec2Int size)
        {
            if (size.X <= 0 || size.Z <= 0) throw new ArgumentOutOfRangeException(nameof(size), size, "A grid needs at least one cell");
            Size = size;
            _floors = new int?[size.X * size.Z];
            _materials = new GroundMaterials[size.X * size.Z];
            _cells = new List<GridObject>[size.X * size.Z];
            for (var i = 0; i < _materials.Length; i++) _materials[i] = GroundMaterials.Ground;
            SimulationRunner = new SimulationRunner(this);
        }

        public Vec2Int Size { get; }
        public Vec2Int CentreCell => Size / 2;
        public SimulationRunner SimulationRunner { get; }

        /// <summary>
        /// Every object of the grid, those held by actors included, in the order they were added.
        /// </summary>
        public IReadOnlyList<GridObject> Objects => _objects;
        public IReadOnlyList<CharacterObject> Characters => _characters;

        /// <summary>
        /// A grid whose every cell has the same floor height (null: no floor) and material.
        /// </summary>
        public static VoxelGrid CreateFlat(Vec2Int size, int? floorHeight = 0, GroundMaterials material = GroundMaterials.Ground)
        {
            var grid = new VoxelGrid(size);
            for (var i = 0; i < grid._floors.Length; i++)
            {
                grid._floors[i] = floorHeight;
                grid._materials[i] = Normalize(material);
            }
            return grid;
        }

        /// <summary>
        /// A disc of floor at floorHeight around the centre cell, cells within radius of it; the
        /// cells outside have no floor.
        /// </summary>
        public static VoxelGrid CreateCircle(Vec2Int size, int radius, int floorHeight)
        {
            var grid = new VoxelGrid(size);
            for (var x = 0; x < size.X; x++)
            for (var z = 0; z < size.Z; z++)
            {
                var cell = new Vec2Int(x, z);
                if (cell.DistanceTo(grid.CentreCell) <= radius)
                    grid._floors[grid.Index(cell)] = floorHeight;
            }
            return grid;
        }

        public static VoxelGrid FromJson(string json) => AnimoSerializer.FromJson<VoxelGrid>(json);
        public string ToJson() => AnimoSerializer.ToJson(this);

        /// <summary>
        /// A deep copy through the JSON form: the same terrain and objects with the same instance
        /// ids, but new object instances and a new SimulationRunner.
        /// </summary>
        public VoxelGrid Copy() => FromJson(ToJson());

        public bool IsInRange(Vec2Int cell) => cell.X >= 0 && cell.Z >= 0 && cell.X < Size.X && cell.Z < Size.Z;

        /// <summary>
        /// Only the cell is checked; heights are not bounded.
        /// </summary>
        public bool IsInRange(Vec3Int position) => IsInRange(position.XZ);

        public int? GetFloorHeight(Vec2Int cell) => IsInRange(cell) ? _floors[Index(cell)] : null;

        /// <summary>
        /// The height objects stand at: the floor height, or 0 (the water line) without a floor.
        /// </summary>
        public int GetSurfaceHeight(Vec2Int cell) => GetFloorHeight(cell) ?? 0;

        public Vec3Int GetSurfacePosition(Vec2Int cell) => new Vec3Int(cell.X, GetSurfaceHeight(cell), cell.Z);

        public bool IsSurfacePosition(Vec3Int position) => IsInRange(position) && position.Y == GetSurfaceHeight(position.XZ);

        /// <summary>
        /// Air outside the grid and over a cell without floor, unless that cell is water, which is
        /// then deep. Under a floor it is the cell's material.
        /// </summary>
        public GroundMaterials GetGroundMaterialAt(Vec2Int cell)
        {
            if (!IsInRange(cell)) return GroundMaterials.Air;
            var material = _materials[Index(cell)];
            if (_floors[Index(cell)] != null) return material;
            return material is GroundMaterials.Water or GroundMaterials.DeepWater ? GroundMaterials.DeepWater : GroundMaterials.Air;
        }

        public bool HasWaterAt(Vec3Int position) =>
            GetGroundMaterialAt(position.XZ) is GroundMaterials.Water or GroundMaterials.DeepWater;

        /// <summary>
        /// Sets the floor height of a cell (null removes the floor). The objects of the cell move
        /// with it and then meet the ground rules: on Air they fall and are destroyed, in water the
        /// kinds that do not survive it are destroyed.
        /// </summary>
        public bool TrySetFloorHeightImmediateAt(Vec2Int cell, int? floorHeight)
        {
            if (!IsInRange(cell) || floorHeight < 0) return false;
            _floors[Index(cell)] = floorHeight;
            var surface = GetSurfacePosition(cell);
            foreach (var obj in GetObjectsAt(cell))
                obj.SetTransform(obj.Transform.WithPosition(surface));
            ApplyGroundRulesAt(cell);
            return true;
        }

        public IReadOnlyList<GridObject> GetObjectsAt(Vec2Int cell) =>
            IsInRange(cell) ? (IReadOnlyList<GridObject>)_cells[Index(cell)] ?? NoObjects : NoObjects;

        public GridObject GetObjectAt(Vec2Int cell, Func<GridObject, bool> predicate = null) => GetObjectAt<GridObject>(cell, predicate);

        public GridObject GetObjectAt(Vec2Int cell, TypeIds typeId) => GetObjectAt<GridObject>(cell, it => it.TypeId == typeId);

        public T GetObjectAt<T>(Vec2Int cell, Func<T, bool> predicate = null) where T : GridObject
        {
            foreach (var obj in GetObjectsAt(cell))
                if (obj is T t && (predicate == null || predicate(t)))
                    return t;
            return null;
        }

        public GridObject GetObjectById(Guid instanceId) => _objectsById.GetValueOrDefault(instanceId);

        public T GetObjectById<T>(Guid instanceId) where T : GridObject => GetObjectById(instanceId) as T;

        public CharacterObject GetCharacter(int? characterId)
        {
            if (characterId == null) return null;
            foreach (var character in _characters)
                if (character.CharacterId == characterId)
                    return character;
            return null;
        }

        public GridObject FindObject(Func<GridObject, bool> predicate)
        {
            foreach (var obj in _objects)
                if (predicate(obj))
                    return obj;
            return null;
        }

        public bool Contains(GridObject obj) => obj != null && obj.Grid == this;

        /// <summary>
        /// A pooled list of the objects of type T; dispose it to give the list back.
        /// </summary>
        public PooledList<T> LeaseObjectsOfType<T>() where T : GridObject
        {
            var lease = PooledList<T>.Acquire();
            foreach (var obj in _objects)
                if (obj is T t)
                    lease.List.Add(t);
            return lease;
        }

        public bool CanOverlap(TypeIds a, TypeIds b) => ObjectRegistry.GetInfo(a).CanOverlap(b);

        /// <summary>
        /// A kind can be placed in a cell of the grid that is not Air and whose every object it can
        /// overlap.
        /// </summary>
        public bool CanPlace(TypeIds typeId, Vec2Int cell) => CanPlace(typeId, cell, null);

        /// <summary>
        /// As for its kind; the object itself and what it carries do not count as occupants.
        /// </summary>
        public bool CanPlace(GridObject obj, Vec2Int cell) => obj != null && CanPlace(obj.TypeId, cell, obj);

        private bool CanPlace(TypeIds typeId, Vec2Int cell, GridObject ignored)
        {
            if (GetGroundMaterialAt(cell) == GroundMaterials.Air) return false;
            var info = ObjectRegistry.GetInfo(typeId);
            foreach (var other in GetObjectsAt(cell))
                if (other != ignored && !info.CanOverlap(other.TypeId))
                    return false;
            return true;
        }

        /// <summary>
        /// Puts an object that belongs to no grid into a cell, at the cell's surface height with the
        /// transform's facing, where CanPlace allows. Placing may destroy it at once (a kind that does
        /// not survive the water there); it still counts as placed.
        /// </summary>
        public bool PlaceOnImmediate(GridObject obj, GridTransform transform)
        {
            if (obj == null || obj.Grid != null || obj.WasDestroyedOrTransformed || obj is HoldableObject { IsBeingHeld: true })
                return false;
            if (!CanPlace(obj, transform.Cell))
                return false;

            AddImmediate(obj, transform);
            return true;
        }

        public bool PlaceOnImmediate(GridObject obj, Vec2Int cell) => PlaceOnImmediate(obj, new GridTransform(GetSurfacePosition(cell)));

        /// <summary>
        /// Creates an object of kind T and places it; null when it cannot be placed.
        /// </summary>
        public T PlaceOnImmediate<T>(Vec2Int cell) where T : GridObject, new()
        {
            var obj = new T();
            return PlaceOnImmediate(obj, cell) ? obj : null;
        }

        /// <summary>
        /// Takes an object off the grid without destroying it; a held object is taken from its
        /// holder. The object keeps its transform.
        /// </summary>
        public bool RemoveFromGridImmediate(GridObject obj)
        {
            if (obj == null || obj.Grid != this) return false;
            if (obj is HoldableObject { Holder: { } holder })
            {
                holder.ReleaseHeldObjectImmediate();
                return true;
            }

            if (obj.IsInCell)
            {
                _cells[Index(obj.Cell)].Remove(obj);
                obj.IsInCell = false;
            }
            Unregister(obj);
            return true;
        }

        /// <summary>
        /// Adds without the CanPlace check, then applies the ground rules of the cell unless told not
        /// to (a saved grid is read back as it was).
        /// </summary>
        internal void AddImmediate(GridObject obj, GridTransform transform, bool applyGroundRules = true)
        {
            var direction = transform.Direction == Directions.NONE ? Directions.Forward : transform.Direction;
            obj.SetTransform(new GridTransform(GetSurfacePosition(transform.Cell), direction));
            var index = Index(transform.Cell);
            (_cells[index] ??= new List<GridObject>()).Add(obj);
            obj.IsInCell = true;
            Register(obj);
            if (applyGroundRules) ApplyGroundRules(obj);
        }

        internal void Register(GridObject obj)
        {
            obj.Grid = this;
            _objects.Add(obj);
            SimulationRunner.OnObjectRegistered(obj);
            _objectsById[obj.InstanceId] = obj;
            if (obj is CharacterObject character) _characters.Add(character);

            using var _ = PooledList<GridObject>.Acquire(out var subObjects);
            obj.GetSubObjectsRecursive(subObjects);
            foreach (var subObject in subObjects)
                if (subObject.Grid != this)
                    Register(subObject);
        }

        internal void Unregister(GridObject obj)
        {
            if (obj.Grid != this) return;
            obj.Grid = null;
            _objects.Remove(obj);
            _objectsById.Remove(obj.InstanceId);
            if (obj is CharacterObject character) _characters.Remove(character);

            using var _ = PooledList<GridObject>.Acquire(out var subObjects);
            obj.GetSubObjectsRecursive(subObjects);
            foreach (var subObject in subObjects)
                Unregister(subObject);
        }

        private void ApplyGroundRulesAt(Vec2Int cell)
        {
            using var objects = GetObjectsAt(cell).GetPooledCopy();
            foreach (var obj in objects.List)
                ApplyGroundRules(obj);
        }

        private void ApplyGroundRules(GridObject obj)
        {
            var info = obj.Info;
            var destroyed = GetGroundMaterialAt(obj.Cell) switch
            {
                GroundMaterials.Air => true,
                GroundMaterials.DeepWater => info.IsDestroyedInDeepWater,
                GroundMaterials.Water => info.IsDestroyedInShallowWater,
                _ => false,
            };
            if (destroyed) obj.DestroyImmediate();
        }

        internal GroundMaterials GetStoredMaterial(Vec2Int cell) => _materials[Index(cell)];

        internal void SetStoredMaterial(Vec2Int cell, GroundMaterials material)
        {
            if (IsInRange(cell)) _materials[Index(cell)] = Normalize(material);
        }

        private static GroundMaterials Normalize(GroundMaterials material) =>
            material == GroundMaterials.Empty ? GroundMaterials.Ground : material;

        private int Index(Vec2Int cell) => cell.X * Size.Z + cell.Z;
    }
}
