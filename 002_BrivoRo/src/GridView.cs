/*
 * Builds and animates the voxel floor view for a level's grid. Every Update centres the view on
 * the grid, scales the floor to the grid's footprint, reads the lerp settings from the prefab
 * library and refreshes one cell behaviour per (x, z) column. Cells are reused, created or
 * destroyed only when the grid size changes. Each cell stacks a tall base block under up to five
 * blocks and eases its floor and object heights toward the simulation's floor height. The
 * coordinate helpers convert between grid, local and world space, scaling by BlockSize and adding
 * each cell's in-progress height offset.
 */
using UnityEngine;

using Vec2Int = BrivoRo.Animo.Numerics.Vec2Int;
using Vec3Int = BrivoRo.Animo.Numerics.Vec3Int;
using BrivoRo.Animo;
using BrivoRo.Animo.Tools;
using System.Collections.Generic;

public class GridView : MonoBehaviour
{
    public Level Level;
    [SerializeField] private Transform BlockPrefab;
    [SerializeField] private Transform FloorObject;
    /// <summary>
    /// This is the base block's local Y scale, and also how far the base block is placed below the
    /// cell origin.
    /// </summary>
    [SerializeField] private int BottomBlockScale = 25;
    [SerializeField, EditModeOnly] private bool WillShowBlocksInHierarchy;

    /// <summary>
    /// One grid height step is half a local unit tall, so grid Y 4 sits at local y 2.
    /// </summary>
    public static Vector3 BlockSize = new Vector3(1, 0.5f, 1);

    /// <summary>
    /// The array starts empty and _maxHeight starts at 0, so the first RefreshBlocks compares (0,
    /// 0, 0) with (X, 5, Z) and always builds the cells.
    /// </summary>
    BlockCellBehaviour[,] _blockGrid2d = new BlockCellBehaviour[0, 0];
    private static readonly int MaxHeight = 5;
    /// <summary>
    /// Holds the stack height the cells were last built with. RefreshBlocks compares against it,
    /// and cells read it when they create blocks.
    /// </summary>
    private int _maxHeight;

    private BrivoRo.Animo.VoxelGrid Grid => Level.Grid;

    private Material _material;

    //Floor Lerping Stuff
    private float FloorRaiseTime;
    private AnimationCurve FloorRaiseCurve;
    private AnimationCurve FloorLowerCurve;
    private AnimationCurve ObjectRaiseCurve;
    private AnimationCurve ObjectLowerCurve;

    public void Update()
    {
        var grid = Level.Grid;

        var t = transform;
        // Shifting by half the grid puts the grid's centre at the parent's origin; for example, a
        // 10×6 grid moves to local (-5, 0, -3).
        t.localPosition = new Vector3(grid.Size.X / -2f, 0, grid.Size.Z / -2f);
        FloorObject.localScale = new Vector3(grid.Size.X, 1, grid.Size.Z);
        FloorObject.position = t.position;

        var instance = PrefabLibrary.Instance;
        // These settings are read again every frame, so changes in the library reach animations
        // that are already running.
        FloorRaiseTime = instance.FloorLerpDuration;
        FloorRaiseCurve = instance.RaiseFloorLerpCurve;
        FloorLowerCurve = instance.LowerFloorLerpCurve;
        ObjectRaiseCurve = instance.RaiseObjectLerpCurve;
        ObjectLowerCurve = instance.LowerObjectLerpCurve;
        RefreshBlocks(grid);
    }

    private void RefreshBlocks(VoxelGrid grid)
    {
        // When the current size equals the grid size at height 5, only Refresh runs on the
        // existing cells and nothing is rebuilt.
        var oldSize = _blockGrid2d == null ? new Vec3Int(0, 0, 0) : new Vec3Int(_blockGrid2d.GetLength(0), _maxHeight, _blockGrid2d.GetLength(1));
        var newSize = grid.Size.WithY(MaxHeight);

        if(oldSize == newSize) {
            foreach (var block in _blockGrid2d)
            {
                block.Refresh();
            }
            return;
        }

        _maxHeight = MaxHeight;

        // Existing cells are collected so they can be reused in order. Only the shortfall is
        // created and only the excess is destroyed.
        using(var pooledList = PooledList<BlockCellBehaviour>.Acquire()) {
            if(_blockGrid2d != null) {
                foreach (var block in _blockGrid2d)
                {
                    pooledList.List.Add(block);
                }
            }

            _blockGrid2d = new BlockCellBehaviour[grid.Size.X, grid.Size.Z];
            int targetCount = grid.Size.X * grid.Size.Z;

            // Update or create new cells
            for (int i = pooledList.List.Count; i < targetCount; i++)
            {
                var go = new GameObject();
                // Passing false places the new cell in the view's local space rather than keeping
                // its world position.
                go.transform.SetParent(transform, false);
                var block = go.AddComponent<BlockCellBehaviour>();
                pooledList.List.Add(block);
            }

            // Remove unwanted cells
            for (int i = targetCount; i < pooledList.List.Count; i++)
            {
                var block = pooledList.List[i];
                Destroy(block.gameObject);

            }

            // The destroyed entries are dropped, so the list holds exactly targetCount cells for
            // the indexing below.
            if (targetCount < pooledList.List.Count)
                pooledList.List.RemoveRange(targetCount, pooledList.List.Count - targetCount);

            for (int x = 0; x < grid.Size.X; x++)
            {
                for (int z = 0; z < grid.Size.Z; z++)
                {
                    // The list is read row by row; for example, with Z = 4, cell (2, 1) takes
                    // entry 9.
                    var block = pooledList.List[x * grid.Size.Z + z];
                    _blockGrid2d[x, z] = block;    //Assign after sort!

                    // Reused cells are initialized again too, which moves them and resizes their
                    // stacks to _maxHeight. _maxHeight is set before this loop.
                    block.Initialize(this, x, z);

                    if (!WillShowBlocksInHierarchy)
                        block.gameObject.hideFlags = HideFlags.HideInHierarchy;
                }
            }


            foreach (var block in _blockGrid2d)
            {
                block.Refresh();
            }
        }

    }

    public Vector3 GetCentre()
    {
        // The full grid extent is converted with raw heights, halved and flattened. For a 10×6
        // grid this gives (10, 2.5, 6), then (5, 1.25, 3), then local (5, 0, 3).
        var dimensions = _blockGrid2d == null ? new Vec3Int(0, 0, 0) : new Vec3Int(_blockGrid2d.GetLength(0), _maxHeight, _blockGrid2d.GetLength(1));

        var localPos = GridToLocalPosition(dimensions, GroundCoordinateTypes.Raw);
        localPos /= 2;
        localPos.y = 0;

        return LocalToWorldPosition(localPos);
    }

    public Vector3 GridToWorldDirection(Vec2Int lookDirection)
    {
        // The direction is mapped onto the XZ plane and rotated with the view. It is not
        // normalised, so a diagonal keeps a length of about 1.41.
        return transform.rotation * new Vector3(lookDirection.X, 0, lookDirection.Z);
    }

    public Vec3Int WorldToGridPosition(Vector3 worldPosition)
    {
        var local = transform.InverseTransformPoint(worldPosition);
        return LocalToGridPosition(local);
    }

    public Vector3 GridToWorldPosition(Vec3Int gridPosition, GroundCoordinateTypes coordinateType = GroundCoordinateTypes.Raw)
    {
        var localPosition = GridToLocalPosition(gridPosition, coordinateType);
        return transform.TransformPoint(localPosition);
    }

    public Vector3 CellToWorldPosition(Vec2Int cellPosition)
    {
        var localPosition = GridToLocalPosition((Vec3Int)cellPosition, GroundCoordinateTypes.Raw);
        return transform.TransformPoint(localPosition);
    }

    public Vector3 CellToWorldGroundPosition(Vec2Int cellPosition, GroundCoordinateTypes coordinateType)
    {
        // The cell's surface position comes from the grid, and the chosen offset is then added, so
        // the result follows the floor's current animation.
        var gridPosition = Grid.GetSurfacePosition(cellPosition);
        var localPosition = GridToLocalPosition(gridPosition, coordinateType);
        return transform.TransformPoint(localPosition);
    }

    public Vector3 WorldToLocalPosition(Vector3 worldPosition) => transform.InverseTransformPoint(worldPosition);
    public Vector3 LocalToWorldPosition(Vector3 localPosition) => transform.TransformPoint(localPosition);

    public Vec3Int LocalToGridPosition(Vector3 localPosition)
    {
        // Undoes the block size scaling, e.g. a local height of 1 is grid height 2.
        return new Vector3(localPosition.x / BlockSize.x, localPosition.y / BlockSize.y, localPosition.z / BlockSize.z).RoundToInt().ToAnimo();
    }

    public Vector3 CellToLocalPosition(Vec2Int gridPosition) => GridToLocalPosition(gridPosition.X0Z, GroundCoordinateTypes.Raw);
    private Vector3 GridToLocalPosition(Vec3Int gridPosition, GroundCoordinateTypes coordinateType)
    {

        var localPosition = ((Vector3)gridPosition.ToUnity());
        // This check guards the array index; positions outside the grid, or without a cell, keep
        // their raw height.
        bool isCellExists = gridPosition.X < _blockGrid2d.GetLength(0) && gridPosition.Z < _blockGrid2d.GetLength(1) && gridPosition.X >= 0 && gridPosition.Z >= 0;
        if (Grid.IsInRange(gridPosition) && isCellExists)
        {
            var block = _blockGrid2d[gridPosition.X, gridPosition.Z];
            // Floor and Object add how far the cell's animated height lags its target. For
            // example, a floor easing from 1 toward 3 that is now at 2 gives -1, so a position at
            // the target height is drawn at the current height.
            var height = coordinateType switch
            {
                GroundCoordinateTypes.Raw => 0,
                GroundCoordinateTypes.Floor => block.FloorHeight - block.TargetHeight,
                GroundCoordinateTypes.Object => block.ObjectFloorHeight - block.TargetHeight,
                _ => throw new System.ArgumentOutOfRangeException(nameof(coordinateType), coordinateType, null),
            };

            localPosition.y += height;
        }

        // Scaling comes after the offset, so the offset is in grid units like the position.
        localPosition.Scale(BlockSize);
        return localPosition;
    }

    public Vec3Int WorldToGridDirection(Vector3 worldDirection)
    {
        var localDirection = transform.InverseTransformDirection(worldDirection);
        return localDirection.ToAnimo().ToUnitDirection();
    }

    public void UpdateBlockMaterial(Material sharedBlockMaterial)
    {
        // Passing the same material again skips the pass over every cell. A null material is
        // stored, but SetBlockMaterial then leaves the blocks unchanged.
        if (_material == sharedBlockMaterial)
            return;

        _material = sharedBlockMaterial;

        foreach (var block in _blockGrid2d)
        {
            block.UpdateMaterial();
        }
    }

    /// <summary>
    /// One (x, z) column of the view: a base block plus a stack of _maxHeight blocks whose Y scales
    /// follow the animated floor height.
    /// </summary>
    internal class BlockCellBehaviour : MonoBehaviour
    {
        [ReadOnly, SerializeField]
        public GridView View;

        [ReadOnly, SerializeField] private List<Transform> Blocks = new List<Transform>();
        [ReadOnly, SerializeField] private Transform BottomBlock;
        [ReadOnly, SerializeField] private int X = -1;
        [ReadOnly, SerializeField] private int Z = -1;

        public int TargetHeight = 0;
        /// <summary>
        /// The start values of -1 match a cell with no floor, where every block is hidden.
        /// </summary>
        private float _startFloor = -1;
        private float _lerpStartTime;

        public float FloorHeight = -1;
        public float ObjectFloorHeight;
        private float _startObjFloor;

        private Vec2Int Cell => new(X, Z);

        public void Initialize(GridView gridView, int x, int z)
        {
            View = gridView;

            if (x != X || z != Z)
                name = $"({x}, {z})";
            X = x;
            Z = z;

            transform.localPosition = View.CellToLocalPosition(Cell);

            if (BottomBlock == null)
            {
                // The base block is created once per cell and kept on later Initialize calls; only
                // its position is reset each time.
                BottomBlock = Instantiate(View.BlockPrefab, transform);
                SetBlockMaterial(BottomBlock);
                BottomBlock.localScale = new Vector3(1, View.BottomBlockScale, 1);
                BottomBlock.localRotation = Quaternion.identity;
            }


            BottomBlock.localPosition = Vector3.down * View.BottomBlockScale;

            // The stack grows to _maxHeight and keeps its existing blocks. Block i sits at local
            // height i × 0.5, which matches BlockSize.
            for (int i = Blocks.Count; i < View._maxHeight; i++)
            {
                var block = Instantiate(View.BlockPrefab, transform, false);
                SetBlockMaterial(block);

                if (!View.WillShowBlocksInHierarchy)
                    block.gameObject.hideFlags = HideFlags.HideInHierarchy;

                block.localPosition = Vector3.up * (i * BlockSize.y);
                Blocks.Add(block);
            }

            for (int i = View._maxHeight; i < Blocks.Count; i++)
            {
                var block = Blocks[i];
                Destroy(block.gameObject);
            }

            if (View._maxHeight < Blocks.Count)
                Blocks.RemoveRange(View._maxHeight, Blocks.Count - View._maxHeight);
        }

        public void Refresh()
        {
            // A cell with no floor counts as height -1.
            int floor = View.Grid.GetFloorHeight(Cell) ?? -1;
            // A lerp restarts only when the grid's floor height changes. It starts from the
            // heights shown now, so a change during an animation continues from where the cell is.
            if (floor != TargetHeight)
            {
                _lerpStartTime = Time.time;
                TargetHeight = floor;
                _startFloor = FloorHeight;
                _startObjFloor = ObjectFloorHeight;
            }

            // Descent is judged against the start height rather than the current one, so the
            // chosen curve stays the same for the whole lerp.
            var liftingDown = TargetHeight < _startFloor; 
            var lerpEndTime = _lerpStartTime + View.FloorRaiseTime;

            //Clamps Lerp Value to get back just when the lerp was finished
            if (lerpEndTime < Time.time && TargetHeight == FloorHeight && TargetHeight == ObjectFloorHeight) return;

            // Progress is the elapsed fraction of FloorRaiseTime, which is used for both raising
            // and lowering. For example, with a 0.5 s duration, 0.2 s after a change gives 0.4.
            var lerpValue = MathHelpers.Clamp(Mathf.InverseLerp(_lerpStartTime, lerpEndTime, Time.time), 0, 1);
            float floorHeightValue = liftingDown ? 1 - EvaluateRounded(View.FloorLowerCurve, lerpValue) : EvaluateRounded(View.FloorRaiseCurve, lerpValue);
            float objFloorValue = liftingDown ? 1 - EvaluateRounded(View.ObjectLowerCurve, lerpValue) : EvaluateRounded(View.ObjectRaiseCurve, lerpValue);
            var targetHeight = TargetHeight;

            // The unclamped lerp lets curve values outside 0 to 1 carry the height past its start
            // or target.
            FloorHeight = Mathf.LerpUnclamped(_startFloor, targetHeight, floorHeightValue);
            ObjectFloorHeight = Mathf.LerpUnclamped(_startObjFloor, targetHeight, objFloorValue);
            // Level -1 is the base block, and level n covers heights n to n+1. For example, at
            // FloorHeight 1.5 the base block and block 0 are full, block 1 is half height and the
            // higher blocks are hidden.
            for (int level = -1; level < Blocks.Count; level++)
            {
                var levelBottom = level;
                var levelTop = level + 1;
                var height = Mathf.InverseLerp(levelBottom, levelTop, FloorHeight);

                if (level != Blocks.Count - 1)
                    height = MathHelpers.Clamp01(height);

                Transform block = level == -1 ? BottomBlock : Blocks[level];
                float blockSize = level == -1 ? View.BottomBlockScale : BlockSize.y;

                // A block with zero height is deactivated rather than kept at zero scale.
                block.gameObject.SetActive(!Mathf.Approximately(height, 0));

                var t = block.transform;
                var scale = t.localScale;
                scale.y = height * blockSize;
                t.localScale = scale;
            }
        }

        /// <summary>
        /// Only the exact ends 0 and 1 are rounded. A curve ending at 0.9999 then gives exactly 1,
        /// so the heights land exactly on the target and Refresh's early return can trigger.
        /// </summary>
        internal static float EvaluateRounded(AnimationCurve curve, float f)
        {
            var y = (curve.Evaluate(f));
            if (f == 0 || f == 1)
                y = Mathf.Round(y);
            return y;
        }

        /// <summary>
        /// Maps a block back to its grid position, using height -1 for the base block and the stack
        /// index otherwise. Returns null for a transform this cell does not own.
        /// </summary>
        public Vec3Int? FindBlock(Transform blockTransform)
        {
            if (BottomBlock == blockTransform) return new Vec3Int(X, -1, Z);

            var index = Blocks.IndexOf(blockTransform);
            if (index >= 0)
                return new Vec3Int(X, index, Z);

            return null;
        }

        public void UpdateMaterial()
        {
            foreach (var block in Blocks)
                SetBlockMaterial(block);
            SetBlockMaterial(BottomBlock);
        }

        private void SetBlockMaterial(Transform block)
        {
            // With no shared material set, the blocks keep the prefab's material.
            if (View._material == null) return;

            block.GetComponent<MeshRenderer>().sharedMaterial = View._material;
        }
    }
}
