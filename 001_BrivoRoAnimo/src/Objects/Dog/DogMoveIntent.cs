using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo.Objects.Dog
{
    /// <summary>
    /// One of the two moves a dog makes in a step: a turn, or a step forward onto a floor no higher
    /// than its own (dogs do not climb, do not push and do not jump off the grid). The second move
    /// of the step is nextMoveIntent, run right after this one when this one went ahead.
    /// </summary>
    public class DogMoveIntent : Intent
    {
        public enum DogMoveResults
        {
            NotStarted,
            Failed,
            Turned,
            MovedForward,
            /// <summary>Stepped forward one level down.</summary>
            TeleportedDescend,
            /// <summary>Stepped forward more than one level down.</summary>
            TeleportedDrop,
        }

        public DogMoveIntent(DogObject dog, DogObject.Actions action, DogMoveIntent nextMoveIntent = null) : base(dog)
        {
            Action = action;
            this.nextMoveIntent = nextMoveIntent;
        }

        public DogObject.Actions Action { get; }
        public readonly DogMoveIntent nextMoveIntent;

        /// <summary>
        /// The action as carried out: Wait until the intent has run.
        /// </summary>
        public DogObject.Actions EffectiveAction { get; private set; }
        public DogMoveResults MoveResult { get; private set; }
        public Vec3Int MoveDelta { get; private set; }

        public override Vec2Int? ClaimedCell => Action == DogObject.Actions.MoveForward ? Source.Transform.FrontCell : null;

        protected override void OnFailed() => MoveResult = DogMoveResults.Failed;

        protected override bool Execute(SimulationRunner runner)
        {
            EffectiveAction = Action;
            MoveResult = Move() ?? DogMoveResults.Failed;
            var moved = MoveResult != DogMoveResults.Failed;
            if (moved && nextMoveIntent != null) runner.Issue(nextMoveIntent);
            return moved;
        }

        private DogMoveResults? Move()
        {
            var dog = Source;
            Directions turn;
            switch (Action)
            {
                case DogObject.Actions.RightTurn: turn = Directions.Right; break;
                case DogObject.Actions.LeftTurn: turn = Directions.Left; break;
                case DogObject.Actions.AroundTurn: turn = Directions.Backward; break;
                case DogObject.Actions.MoveForward:
                    var grid = dog.Grid;
                    var start = dog.Position;
                    var target = dog.Transform.FrontCell;
                    if (!DogObject.CanWalk(grid, dog.Cell, target)) return null;
                    grid.MoveImmediate(dog, target, dog.Direction);
                    MoveDelta = dog.Position - start;
                    return MoveDelta.Y == 0 ? DogMoveResults.MovedForward :
                        MoveDelta.Y == -1 ? DogMoveResults.TeleportedDescend : DogMoveResults.TeleportedDrop;
                default:
                    return null;
            }
            return dog.TryRotateImmediate(dog.Transform.GetAbsoluteDirection(turn)) ? DogMoveResults.Turned : null;
        }
    }
}
