using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Intents
{
    /// <summary>
    /// How a walk ended: Success (moved, falling off an edge included), Blocked (the terrain or an
    /// occupier stopped it; the walker stayed), Failed (it lost the cell to another intent).
    /// </summary>
    public enum MoveResults
    {
        None,
        Success,
        Blocked,
        Failed,
    }

    /// <summary>
    /// An object walks one cell in a direction (its facing, for characters). It climbs at most
    /// MaxClimb and drops any height; it may go over Air or off the grid, and then falls. An
    /// occupier in the way that can be pushed is pushed first; otherwise the walk is blocked.
    /// Objects in the entered cell are told they were stepped on.
    /// </summary>
    public class WalkIntent : Intent
    {
        public const int MaxClimb = 1;

        public WalkIntent(GridObject walker, Vec2Int direction) : base(walker)
        {
            WalkDirection = direction;
            OriginPosition = walker.Position;
        }

        public Vec2Int WalkDirection { get; }
        public Vec3Int OriginPosition { get; }
        public MoveResults MoveResult { get; private set; }

        /// <summary>
        /// Where the walker ended minus where it started; zero when it did not move.
        /// </summary>
        public Vec3Int MoveDelta { get; private set; }

        public Vec2Int TargetCell => OriginPosition.XZ + WalkDirection;

        public override Vec2Int? ClaimedCell => TargetCell;

        protected override void OnFailed() => MoveResult = MoveResults.Failed;

        protected override bool Execute(SimulationRunner runner)
        {
            var grid = Source.Grid;
            if (!Source.IsOnGrid || grid == null)
            {
                MoveResult = MoveResults.Failed;
                return false;
            }

            var target = TargetCell;
            var floor = grid.GetFloorHeight(target);
            if (floor.HasValue && floor.Value - Source.Position.Y > MaxClimb)
            {
                MoveResult = MoveResults.Blocked;
                return false;
            }

            var blocker = grid.GetBlockerFor(Source, target);
            if (blocker != null && blocker.IsPushable)
            {
                runner.Issue(new PushIntent(blocker, WalkDirection, this));
                blocker = grid.GetBlockerFor(Source, target);
            }
            if (blocker != null)
            {
                MoveResult = MoveResults.Blocked;
                return false;
            }

            grid.MoveImmediate(Source, target, Source.Direction);
            MoveResult = MoveResults.Success;
            MoveDelta = Source.Position - OriginPosition;
            if (Source.IsOnGrid)
            {
                using var steppedOn = grid.GetObjectsAt(target).GetPooledCopy(it => it != Source);
                foreach (var obj in steppedOn.List)
                    if (!obj.WasDestroyedOrTransformed)
                        obj.OnSteppedOn(Source, this, runner);
            }
            return true;
        }
    }

    /// <summary>
    /// An object turns in place; Direction is the turn relative to its facing (Right, Left or
    /// Backward).
    /// </summary>
    public class TurnIntent : Intent
    {
        public TurnIntent(GridObject turner, Directions direction) : base(turner) => Direction = direction;

        public Directions Direction { get; }

        protected override bool Execute(SimulationRunner runner)
        {
            var absolute = Source.Transform.GetAbsoluteDirection(Direction);
            return Source.TryRotateImmediate(absolute);
        }
    }

    /// <summary>
    /// An object is pushed one cell (by a walker, OriginIntent). What moving means is its kind's
    /// (GridObject.OnPushed; by default it slides where it fits, and falls over Air).
    /// </summary>
    public class PushIntent : Intent
    {
        /// <summary>
        /// None: nothing moved; Pushed: it moved one cell; Blocked: it could not move.
        /// </summary>
        public enum Results
        {
            None,
            Pushed,
            Blocked,
        }

        public PushIntent(GridObject pushed, Vec2Int direction, Intent originIntent) : base(pushed, originIntent)
        {
            PushDirection = direction;
            OriginPosition = pushed.Position;
        }

        public Vec2Int PushDirection { get; }
        public Vec3Int OriginPosition { get; }
        public Results Result { get; set; }

        public Vec2Int TargetCell => OriginPosition.XZ + PushDirection;

        protected override bool Execute(SimulationRunner runner)
        {
            var moved = Source.OnPushed(this, runner);
            if (Result == Results.None) Result = moved ? Results.Pushed : Results.Blocked;
            return moved;
        }
    }

    /// <summary>
    /// An actor flinches from a hit (OriginIntent): it lets go of what it holds, which drops into
    /// its cell (a character is also stunned, see CharacterObject.OnTargeted).
    /// </summary>
    public class FlinchIntent : Intent
    {
        public FlinchIntent(Actor actor, Intent originIntent) : base(actor, originIntent) { }

        protected override bool Execute(SimulationRunner runner)
        {
            var actor = (Actor)Source;
            if (actor.HeldObject is { } held && actor.IsOnGrid)
            {
                var grid = actor.Grid;
                actor.ReleaseHeldObjectImmediate();
                if (!grid.PlaceOnImmediate(held, new GridTransform(held.Position, actor.Direction)))
                    actor.TryHoldImmediate(held);
            }
            return true;
        }
    }
}
