using System;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

/// <summary>
/// Casts the pointer's ray from the main camera into the open levels. Each grid is walked cell by
/// cell in grid units (a cell one unit wide around its integer position, a floor step one unit
/// high): the floor plane at height 0 over the grid, the stacked floor blocks of each cell and the
/// objects standing in the cells. The level with the nearest hit is reported; distances are world
/// distances along the ray.
/// </summary>
[Serializable]
public class GridRaycaster
{
    public struct Result
    {
        public Level HitLevel;
        public bool DidHitUI;

        /// <summary>The cell where the ray meets the grid's floor plane (height 0), raised floors or not.</summary>
        public Vec2Int? HitFloorCell;
        public float HitFloorDistance;

        /// <summary>The first floor block the ray enters: its cell and step (0 is the lowest).</summary>
        public Vec3Int? HitBlock;
        public float HitBlockDistance;

        /// <summary>The nearest object with a behaviour in front of any block; within a cell, a character before what lies under it.</summary>
        public GridObject HitGridObject;
        public GridObjectBehaviour HitObjectBehaviour;
        public float HitObjectDistance;

        public bool DidHitFloor => HitFloorCell.HasValue;
        public bool DidHitBlock => HitBlock.HasValue;
        public bool DidHitObject => HitGridObject != null;

        public float NearestDistance => MathF.Min(DidHitFloor ? HitFloorDistance : float.PositiveInfinity,
            MathF.Min(DidHitBlock ? HitBlockDistance : float.PositiveInfinity, DidHitObject ? HitObjectDistance : float.PositiveInfinity));
    }

    /// <summary>Height of an object's pick box, in floor steps above the surface it stands on.</summary>
    public float ObjectHeight = 2f;
    public float MaxDistance = 1000f;
    public LayerMask BubbleLayers = -1;

    private Result _result;

    public Bubble HoveredBubble { get; private set; }

    public ref Result GetMouseRaycast() => ref Raycast(Pointer.current.position.ReadValue());

    public ref Result Raycast(Vector2 screenPosition)
    {
        _result = default;
        // As the canvas blocks the grid: while a panel is open its blocker takes the pointer wherever it is.
        _result.DidHitUI = AnimoUI.Instance && (AnimoUI.Instance.IsPanelOpen || AnimoUI.Instance.HoveredElements.Count > 0);

        var camera = Camera.main;
        if (!camera)
        {
            SetHoveredBubble(null);
            return ref _result;
        }

        var ray = camera.ScreenPointToRay(screenPosition);
        var bubble = !_result.DidHitUI && Physics.Raycast(ray, out var bubbleHit, MaxDistance, BubbleLayers) && bubbleHit.collider
            ? bubbleHit.collider.GetComponentInParent<Bubble>()
            : null;
        SetHoveredBubble(bubble);

        // Only the clouds' overview picks among the levels (a click there opens a cloud); otherwise
        // the tools act on the current level alone.
        var manager = LevelManager.Instance;
        var current = manager && manager.Mode != LevelManagerModes.MultiCloud ? manager.Level : null;
        var nearest = float.PositiveInfinity;
        foreach (var level in Object.FindObjectsByType<Level>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            if (level.Grid == null || !level.View || current && level != current)
                continue;
            var hit = new Result { DidHitUI = _result.DidHitUI };
            CastIntoLevel(level, ray, ref hit);
            var distance = hit.NearestDistance;
            if (distance >= nearest)
                continue;
            nearest = distance;
            hit.HitLevel = level;
            _result = hit;
        }
        return ref _result;
    }

    private void SetHoveredBubble(Bubble bubble)
    {
        if (HoveredBubble == bubble)
            return;
        if (HoveredBubble)
            HoveredBubble.OnHoverExit();
        HoveredBubble = bubble;
        if (bubble)
            bubble.OnHoverEnter();
    }

    private void CastIntoLevel(Level level, Ray ray, ref Result hit)
    {
        var grid = level.Grid;
        var view = level.View.transform;
        var block = GridView.BlockSize;
        var localOrigin = view.InverseTransformPoint(ray.origin);
        var localDirection = view.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
        // Grid units, with cell (x, z) spanning [x, x + 1) so that cell borders are whole numbers.
        var o = new Vector3(localOrigin.x / block.x + 0.5f, localOrigin.y / block.y, localOrigin.z / block.z + 0.5f);
        var d = new Vector3(localDirection.x / block.x, localDirection.y / block.y, localDirection.z / block.z);
        var size = grid.Size;

        if (d.y != 0)
        {
            var t = -o.y / d.y;
            var cell = new Vec2Int(Mathf.FloorToInt(o.x + t * d.x), Mathf.FloorToInt(o.z + t * d.z));
            if (t >= 0 && t <= MaxDistance && grid.IsInRange(cell))
            {
                hit.HitFloorCell = cell;
                hit.HitFloorDistance = t;
            }
        }

        if (!ClipToSlab(o.x, d.x, size.X, out var tIn, out var tOut) || !ClipToSlab(o.z, d.z, size.Z, out var zIn, out var zOut))
            return;
        tIn = MathF.Max(MathF.Max(tIn, zIn), 0);
        tOut = MathF.Min(MathF.Min(tOut, zOut), MaxDistance);
        if (tIn > tOut)
            return;

        // Cell walk (Amanatides–Woo) through the cells the ray crosses, nearest first.
        var start = o + d * tIn;
        int x = Math.Clamp(Mathf.FloorToInt(start.x), 0, size.X - 1), z = Math.Clamp(Mathf.FloorToInt(start.z), 0, size.Z - 1);
        int stepX = Math.Sign(d.x), stepZ = Math.Sign(d.z);
        var nextX = stepX == 0 ? float.PositiveInfinity : (x + (stepX > 0 ? 1 : 0) - o.x) / d.x;
        var nextZ = stepZ == 0 ? float.PositiveInfinity : (z + (stepZ > 0 ? 1 : 0) - o.z) / d.z;
        var deltaX = stepX == 0 ? float.PositiveInfinity : MathF.Abs(1 / d.x);
        var deltaZ = stepZ == 0 ? float.PositiveInfinity : MathF.Abs(1 / d.z);
        var cellIn = tIn;
        while (x >= 0 && x < size.X && z >= 0 && z < size.Z)
        {
            var cellOut = MathF.Min(MathF.Min(nextX, nextZ), tOut);
            var cell = new Vec2Int(x, z);
            var floor = grid.GetFloorHeight(cell);
            var surface = floor ?? 0;

            if (!hit.DidHitObject)
            {
                foreach (var obj in grid.GetObjectsAt(cell))
                {
                    // All share one box: a character standing in the cell is met before what lies there (a quest marker, paint, an item), whichever comes first.
                    if (hit.DidHitObject && obj is not CharacterObject)
                        continue;
                    var behaviour = level.Controller.GetObjectBehaviour(obj);
                    if (behaviour == null || !ClipToHeight(o.y, d.y, surface, surface + ObjectHeight, cellIn, cellOut, out var objectIn))
                        continue;
                    hit.HitGridObject = obj;
                    hit.HitObjectBehaviour = behaviour;
                    hit.HitObjectDistance = objectIn;
                    if (obj is CharacterObject)
                        break;
                }
            }

            if (floor > 0 && ClipToHeight(o.y, d.y, 0, floor.Value, cellIn, cellOut, out var blockIn))
            {
                var step = Math.Clamp(Mathf.FloorToInt(o.y + d.y * blockIn), 0, floor.Value - 1);
                hit.HitBlock = new Vec3Int(x, step, z);
                hit.HitBlockDistance = blockIn;
                if (hit.DidHitObject && hit.HitObjectDistance > blockIn)
                {
                    hit.HitGridObject = null;
                    hit.HitObjectBehaviour = null;
                }
                return;
            }

            if (cellOut >= tOut)
                return;
            cellIn = cellOut;
            if (nextX < nextZ)
            {
                x += stepX;
                nextX += deltaX;
            }
            else
            {
                z += stepZ;
                nextZ += deltaZ;
            }
        }
    }

    /// <summary>The span of t where origin + t·direction lies within [0, extent] on one axis.</summary>
    private static bool ClipToSlab(float origin, float direction, float extent, out float tIn, out float tOut)
    {
        if (direction == 0)
        {
            tIn = float.NegativeInfinity;
            tOut = float.PositiveInfinity;
            return origin >= 0 && origin <= extent;
        }
        var a = -origin / direction;
        var b = (extent - origin) / direction;
        tIn = MathF.Min(a, b);
        tOut = MathF.Max(a, b);
        return true;
    }

    /// <summary>Where, within [tIn, tOut], the ray's height first lies within [bottom, top].</summary>
    private static bool ClipToHeight(float originY, float directionY, float bottom, float top, float tIn, float tOut, out float tHit)
    {
        var crosses = ClipToSlab(originY - bottom, directionY, top - bottom, out var a, out var b);
        tHit = MathF.Max(tIn, a);
        return crosses && tHit <= MathF.Min(tOut, b);
    }
}
