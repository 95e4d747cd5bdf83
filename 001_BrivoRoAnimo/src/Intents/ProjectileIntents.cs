using System.Collections.Generic;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// An object (the Source) flies or rolls away from where it is, or from its holder's hands,
    /// in a direction for at most MaxDistance cells. The first occupier in its way is aimed at
    /// (OnTargetedIntent: a character may catch it) and the object stops in front of it; over Air
    /// or off the grid it falls and is destroyed. Path lists the points it passed, for the views.
    /// </summary>
    public abstract class ProjectileIntent : Intent
    {
        public enum PathPointTypes
        {
            /// <summary>A raw point (the height is the point's own).</summary>
            Point,
            /// <summary>The object rests on the floor of the tile.</summary>
            MoveToTile,
            /// <summary>Between two tiles of a roll, on the floor.</summary>
            RollingMiddle,
            /// <summary>The top of an arc, halfway between this raw point and the previous one.</summary>
            ArcMiddle,
        }

        public readonly struct PathPoint
        {
            public PathPoint(Vec3Int position, PathPointTypes pathPointType)
            {
                Position = position;
                PathPointType = pathPointType;
            }

            public Vec3Int Position { get; }
            public PathPointTypes PathPointType { get; }
        }

        protected ProjectileIntent(GridObject projectile, Actor launcher, Vec2Int direction, int maxDistance, Intent originIntent = null)
            : base(projectile, originIntent, launcher)
        {
            Launcher = launcher;
            LaunchDirection = direction;
            MaxDistance = maxDistance;
        }

        public Actor Launcher { get; }
        public Vec2Int LaunchDirection { get; }
        public int MaxDistance { get; }
        public List<PathPoint> Path { get; } = new List<PathPoint>();

        /// <summary>
        /// The object the projectile ran into, if any.
        /// </summary>
        public GridObject HitObject { get; private set; }

        protected override bool Execute(SimulationRunner runner)
        {
            var grid = Grid;
            var projectile = Source;
            var wasHeld = projectile is HoldableObject { IsBeingHeld: true };
            if (wasHeld && ((HoldableObject)projectile).Holder != Launcher) return false;
            if (!wasHeld && !projectile.IsOnGrid) return false;

            var start = projectile.Position;
            Path.Add(new PathPoint(wasHeld ? start + Vec3Int.Up : start, wasHeld ? PathPointTypes.Point : PathPointTypes.MoveToTile));
            var (end, blocker) = CalculateProjectilePath(grid, projectile, start);

            if (wasHeld) Launcher.ReleaseHeldObjectImmediate();
            else grid.RemoveFromGridImmediate(projectile);

            if (blocker != null)
            {
                HitObject = blocker;
                runner.Issue(new OnTargetedIntent(blocker, this));
                if (projectile is HoldableObject { IsBeingHeld: true }) return true;
                if (BreaksOnHit)
                {
                    projectile.DestroyImmediate();
                    runner.OnObjectDestroyed(projectile);
                    return true;
                }
            }

            if (grid.GetFloorHeight(end) == null || !grid.IsInRange(end))
            {
                projectile.DestroyImmediate();
                runner.OnObjectDestroyed(projectile);
                return true;
            }

            if (!grid.PlaceOnImmediate(projectile, new GridTransform(grid.GetSurfacePosition(end), LaunchDirection)) &&
                !grid.PlaceOnImmediate(projectile, start.XZ))
            {
                projectile.DestroyImmediate();
                runner.OnObjectDestroyed(projectile);
                return true;
            }
            return end != start.XZ || blocker != null;
        }

        /// <summary>
        /// Whether the projectile breaks when it runs into an occupier (a snowball).
        /// </summary>
        protected virtual bool BreaksOnHit => false;

        /// <summary>
        /// Adds the points after the start to Path and returns the cell where the projectile comes
        /// down and the occupier it ran into (null when none).
        /// </summary>
        protected abstract (Vec2Int end, GridObject blocker) CalculateProjectilePath(VoxelGrid grid, GridObject projectile, Vec3Int start);
    }

    /// <summary>
    /// A projectile thrown in an arc: it passes over anything lower than the top of its arc
    /// (two above its start) and lands MaxDistance cells away, unless an occupier stands on a
    /// cell it would come down on first.
    /// </summary>
    public class ArcLaunchIntent : ProjectileIntent
    {
        public const int ArcHeight = 2;

        public ArcLaunchIntent(GridObject projectile, Actor launcher, Vec2Int direction, int maxDistance, Intent originIntent = null)
            : base(projectile, launcher, direction, maxDistance, originIntent) { }

        protected override (Vec2Int end, GridObject blocker) CalculateProjectilePath(VoxelGrid grid, GridObject projectile, Vec3Int start)
        {
            var peak = start.Y + ArcHeight;
            var cell = start.XZ;
            GridObject blocker = null;
            for (var i = 1; i <= MaxDistance; i++)
            {
                var next = cell + LaunchDirection;
                if (grid.GetFloorHeight(next) > peak) break;
                cell = next;
                if (grid.GetBlockerFor(projectile, next) is { } hit)
                {
                    blocker = hit;
                    cell = next - LaunchDirection;
                    break;
                }
            }

            var landing = grid.GetSurfacePosition(cell);
            var arcTop = new Vec3Int(landing.X, 2 * peak - start.Y, landing.Z);
            Path.Add(new PathPoint(arcTop, PathPointTypes.ArcMiddle));
            Path.Add(new PathPoint(landing, PathPointTypes.MoveToTile));
            return (cell, blocker);
        }
    }

    /// <summary>
    /// A projectile rolling along the ground: it goes down steps but not up, stops in water, and
    /// falls off edges.
    /// </summary>
    public class BallRollIntent : ProjectileIntent
    {
        public BallRollIntent(GridObject projectile, Actor launcher, Vec2Int direction, int maxDistance, Intent originIntent = null)
            : base(projectile, launcher, direction, maxDistance, originIntent) { }

        protected override (Vec2Int end, GridObject blocker) CalculateProjectilePath(VoxelGrid grid, GridObject projectile, Vec3Int start)
        {
            var cell = start.XZ;
            var height = grid.GetSurfaceHeight(cell);
            for (var i = 1; i <= MaxDistance; i++)
            {
                var next = cell + LaunchDirection;
                var floor = grid.GetFloorHeight(next);
                if (floor == null)
                {
                    Path.Add(new PathPoint(new Vec3Int(next.X, height - 1, next.Z), PathPointTypes.Point));
                    return (next, null);
                }
                if (floor > height) break;
                if (grid.GetBlockerFor(projectile, next) is { } hit) return (cell, hit);

                if (floor < height)
                    Path.Add(new PathPoint(grid.GetSurfacePosition(cell), PathPointTypes.RollingMiddle));
                cell = next;
                height = floor.Value;
                Path.Add(new PathPoint(grid.GetSurfacePosition(cell), PathPointTypes.MoveToTile));
                if (grid.HasWaterAt(grid.GetSurfacePosition(cell))) break;
            }
            return (cell, null);
        }
    }
}
