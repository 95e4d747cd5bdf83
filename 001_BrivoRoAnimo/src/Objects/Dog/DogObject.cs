using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Bat;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Flute;
using BrivoRo.Animo.Tools;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Objects.Dog
{
    /// <summary>
    /// A dog that takes two actions a step. Wandering, it strolls around its home cell and follows
    /// the nearest character within InterestRange; left alone its boredom grows, and at full
    /// boredom it poops and then sleeps for SleepSteps steps. A ball thrown or kicked by a
    /// character within PlayRange starts a game with that character: the dog fetches the ball,
    /// brings it back and drops it in front of its partner; its patience runs out (and it wanders
    /// again) unless the partner keeps throwing. Characters pet it (PetDogIntent) unless it sleeps;
    /// a flute sends it to sleep; a hit makes it flinch and drop what it holds.
    /// </summary>
    public class DogObject : Actor
    {
        public const int InterestRange = 4;
        public const int PlayRange = 6;
        public const int WanderRadius = 3;
        public const int SleepSteps = 6;
        public const float BoredomRise = 0.05f;
        public const float PatienceFall = 0.1f;

        public enum States
        {
            Wander,
            Playing,
            Poop,
            Sleeping,
        }

        /// <summary>
        /// In the order of the animator's DogAnimations.
        /// </summary>
        public enum Actions
        {
            Wait,
            MoveForward,
            RightTurn,
            LeftTurn,
            AroundTurn,
            Grab,
            Drop,
            Poop,
        }

        [JsonProperty("PlayPartnerId")]
        private Guid? _playPartnerId;

        [JsonProperty("SleepStepsLeft")]
        private int _sleepStepsLeft;

        private States _stateAtStepStart;
        private Vec2Int? _forcedDestination;
        private bool _forcedNextTo;

        [JsonProperty]
        public Vec2Int? HomeCell { get; set; }

        [JsonProperty]
        public States State { get; private set; }

        /// <summary>
        /// 0..1; grows while the dog wanders alone, full boredom makes it poop and sleep.
        /// </summary>
        [JsonProperty]
        public float Boredom { get; private set; }

        /// <summary>
        /// 1..0 while playing; each throw or kick of the partner fills it again.
        /// </summary>
        [JsonProperty]
        public float PlayPatience { get; private set; }

        public bool IsSleeping => State == States.Sleeping;

        public bool DidTransitionState { get; private set; }

        public Actor PlayPartner => _playPartnerId is { } id ? Grid?.GetObjectById<Actor>(id) : null;

        /// <summary>
        /// The character the wandering dog follows in this step, if any.
        /// </summary>
        public Actor ActorOfInterest { get; private set; }

        /// <summary>
        /// The cells the dog meant to walk in its last step.
        /// </summary>
        public List<Vec2Int> DebugPath { get; private set; }

        /// <summary>
        /// The first of the two actions of the last step.
        /// </summary>
        public Actions FirstAction { get; private set; }

        /// <summary>
        /// Actions to take in the next step instead of its own choice (animation tests).
        /// </summary>
        public Actions? firstActionOverride;
        public Actions? secondActionOverride;

        /// <summary>
        /// Makes the dog head for a cell in its next step (next to it when nextTo is set),
        /// whatever it was doing; it wakes up for it.
        /// </summary>
        public void ForceMove(Vec2Int cell, bool nextTo)
        {
            _forcedDestination = cell;
            _forcedNextTo = nextTo;
        }

        protected internal override void IssueIntents(SimulationRunner runner)
        {
            _stateAtStepStart = State;
            DidTransitionState = false;
            ActorOfInterest = null;
            DebugPath = null;
            FirstAction = Actions.Wait;
            HomeCell ??= Cell;
            if (!IsOnGrid) return;

            if (firstActionOverride is { } first)
            {
                var second = secondActionOverride ?? Actions.Wait;
                firstActionOverride = secondActionOverride = null;
                Perform(runner, first, second);
                return;
            }
            if (_forcedDestination is { } destination)
            {
                _forcedDestination = null;
                if (State != States.Playing) State = States.Wander;
                GoTo(runner, cell => _forcedNextTo ? (cell - destination).ManhattanLength == 1 : cell == destination,
                    _forcedNextTo ? destination : null, Actions.Wait);
                return;
            }

            UpdateState();
            switch (State)
            {
                case States.Poop:
                    Perform(runner, Actions.Poop, Actions.Wait);
                    break;
                case States.Playing:
                    Play(runner);
                    break;
                case States.Wander:
                    Wander(runner);
                    break;
            }
        }

        private void UpdateState()
        {
            switch (State)
            {
                case States.Sleeping:
                    if (--_sleepStepsLeft <= 0) State = States.Wander;
                    break;
                case States.Poop:
                    FallAsleep();
                    break;
                case States.Playing:
                    PlayPatience = Math.Max(0f, PlayPatience - PatienceFall);
                    if (PlayPartner is not { IsOnGrid: true } || PlayPatience <= 0f) State = States.Wander;
                    break;
                case States.Wander:
                    ActorOfInterest = FindNearestCharacter(InterestRange);
                    Boredom = ActorOfInterest != null ? 0f : Math.Min(1f, Boredom + BoredomRise);
                    if (Boredom >= 1f) State = States.Poop;
                    break;
            }
        }

        private void FallAsleep()
        {
            State = States.Sleeping;
            _sleepStepsLeft = SleepSteps;
            Boredom = 0f;
        }

        private void Wander(SimulationRunner runner)
        {
            if (ActorOfInterest is { } actor)
            {
                var target = actor.Cell;
                GoTo(runner, cell => (cell - target).ManhattanLength == 1, target, Actions.Wait);
                return;
            }
            var home = HomeCell ?? Cell;
            var direction = Vec2Int.UnitDirections[Random.Shared.Next(Vec2Int.UnitDirections.Count)];
            var next = Cell + direction;
            if (Random.Shared.Next(2) == 0 && (next - home).ManhattanLength <= WanderRadius && CanWalk(Grid, Cell, next))
                GoTo(runner, cell => cell == next, null, Actions.Wait);
        }

        private void Play(SimulationRunner runner)
        {
            var partner = PlayPartner;
            if (HeldObject is BallObject)
            {
                // Drops the ball on the cell between itself and its partner.
                var target = partner.Cell;
                GoTo(runner, cell => IsDropSpot(cell, target), target, Actions.Drop);
                return;
            }
            using var balls = Grid.LeaseObjectsOfType<BallObject>();
            BallObject nearest = null;
            foreach (var ball in balls.List)
            {
                var distance = (ball.Cell - Cell).ManhattanLength;
                if (ball.IsOnGrid && distance <= PlayRange && (ball.Cell - partner.Cell).ManhattanLength > 1 &&
                    (nearest == null || distance < (nearest.Cell - Cell).ManhattanLength))
                    nearest = ball;
            }
            if (nearest != null)
            {
                var target = nearest.Cell;
                GoTo(runner, cell => (cell - target).ManhattanLength == 1, target, Actions.Grab);
            }
        }

        private bool IsDropSpot(Vec2Int cell, Vec2Int partnerCell)
        {
            var offset = partnerCell - cell;
            return offset.ManhattanLength == 2 && (offset.X == 0 || offset.Z == 0) &&
                   Grid.CanPlace(TypeIds.Ball, cell + offset.ToUnitDirection());
        }

        /// <summary>
        /// Walks the shortest path to the nearest cell that meets the goal, turning on the way,
        /// then faces lookAt and takes finalAction there; two actions at most.
        /// </summary>
        private void GoTo(SimulationRunner runner, Func<Vec2Int, bool> goal, Vec2Int? lookAt, Actions finalAction)
        {
            var path = FindPath(goal);
            DebugPath = path;
            if (path == null) return;

            var cell = Cell;
            var facing = Transform.Forward;
            var actions = new[] { Actions.Wait, Actions.Wait };
            var count = 0;
            var index = 1;
            while (count < 2)
            {
                Vec2Int? wanted = index < path.Count ? path[index] - cell :
                    lookAt is { } look && look != cell ? (look - cell).ToUnitDirection() : null;
                if (wanted is not { } direction) break;
                if (direction != facing)
                {
                    actions[count++] = GetTurn(facing, direction);
                    facing = direction;
                }
                else if (index < path.Count)
                {
                    actions[count++] = Actions.MoveForward;
                    cell = path[index++];
                }
                else
                {
                    if (count == 0) actions[count++] = finalAction;
                    break;
                }
            }
            Perform(runner, actions[0], actions[1]);
        }

        private static Actions GetTurn(Vec2Int facing, Vec2Int direction)
        {
            if (direction == -facing) return Actions.AroundTurn;
            return new GridTransform(Vec3Int.Zero, facing).Right == direction ? Actions.RightTurn : Actions.LeftTurn;
        }

        /// <summary>
        /// The cells from the dog's own to the nearest one that meets the goal, where the dog can
        /// walk; null when there is none.
        /// </summary>
        private List<Vec2Int> FindPath(Func<Vec2Int, bool> goal)
        {
            using var cameFromLease = PooledDict<Vec2Int, Vec2Int>.Acquire(out var cameFrom);
            using var frontierLease = PooledList<Vec2Int>.Acquire(out var frontier);
            cameFrom[Cell] = Cell;
            frontier.Add(Cell);
            for (var i = 0; i < frontier.Count; i++)
            {
                var cell = frontier[i];
                if (goal(cell))
                {
                    var path = new List<Vec2Int> { cell };
                    while (cell != Cell) path.Insert(0, cell = cameFrom[cell]);
                    return path;
                }
                foreach (var direction in Vec2Int.UnitDirections)
                {
                    var next = cell + direction;
                    if (!Grid.IsInRange(next) || cameFrom.ContainsKey(next) || !CanWalk(Grid, cell, next)) continue;
                    cameFrom[next] = cell;
                    frontier.Add(next);
                }
            }
            return null;
        }

        /// <summary>
        /// Whether a dog can step from a cell to its neighbour: onto a floor no higher than its own
        /// where no occupier stands.
        /// </summary>
        internal static bool CanWalk(VoxelGrid grid, Vec2Int from, Vec2Int to)
        {
            if (grid.GetFloorHeight(to) is not { } floor || floor > grid.GetSurfaceHeight(from)) return false;
            foreach (var other in grid.GetObjectsAt(to))
                if (other.Info.IsOccupier)
                    return false;
            return true;
        }

        private void Perform(SimulationRunner runner, Actions first, Actions second)
        {
            FirstAction = first;
            switch (first)
            {
                case Actions.Grab:
                    IssueMainIntent(runner, new GrabIntent(this, Grid.GetObjectAt<HoldableObject>(Transform.FrontCell, it => !it.IsBeingHeld)));
                    break;
                case Actions.Drop when HeldObject != null:
                    IssueMainIntent(runner, HeldObject.CreateDropIntent(this, Transform.FrontCell));
                    break;
                case Actions.MoveForward:
                case Actions.RightTurn:
                case Actions.LeftTurn:
                case Actions.AroundTurn:
                    IssueMoves(runner, first, second);
                    break;
            }
        }

        private void IssueMoves(SimulationRunner runner, Actions first, Actions second)
        {
            var next = second is Actions.MoveForward or Actions.RightTurn or Actions.LeftTurn or Actions.AroundTurn
                ? new DogMoveIntent(this, second)
                : null;
            IssueMainIntent(runner, new DogMoveIntent(this, first, next));
        }

        protected internal override void OnStepEnd(SimulationRunner runner)
        {
            if (State != States.Sleeping)
                foreach (var intent in runner.StepIntents)
                    if (intent is ThrowBallIntent or KickBallIntent && intent.DidSucceed && intent.CausingCharacter is { } thrower &&
                        (thrower.Cell - Cell).ManhattanLength <= PlayRange)
                    {
                        State = States.Playing;
                        _playPartnerId = thrower.InstanceId;
                        PlayPatience = 1f;
                    }
            DidTransitionState = State != _stateAtStepStart;
        }

        public override Intent CreateInteractIntent(CharacterObject user) => new PetDogIntent(this, user);

        protected internal override bool ExecuteKindIntent(KindIntent intent, SimulationRunner runner)
        {
            if (intent is not PetDogIntent pet || IsSleeping) return false;
            Boredom = 0f;
            ActorOfInterest = pet.Petter;
            return true;
        }

        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            switch (intent.OriginIntent)
            {
                case UseIntent { Source: FluteObject }:
                    if (IsSleeping) return false;
                    FallAsleep();
                    return true;
                case ProjectileIntent { Source: BallObject ball } when HeldObject == null && !IsSleeping:
                    MainIntent = runner.Issue(new OnCatchIntent(this, ball, intent));
                    return MainIntent.DidSucceed;
                case ProjectileIntent or SmackIntent or SlashIntent:
                    if (IsSleeping) State = States.Wander;
                    MainIntent = runner.Issue(new FlinchIntent(this, intent));
                    return true;
                default:
                    return false;
            }
        }
    }

    public record DogInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Dog;
        public override Type Type => typeof(DogObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Actors;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;

        /// <summary>
        /// Dogs swim.
        /// </summary>
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new DogObject();

        /// <summary>
        /// Two characters petting the dog at once, or two dogs heading for one cell: one goes ahead.
        /// </summary>
        public override List<(float weight, IntentConflictResolver resolver)> RegisterConflictResolvers() => new()
        {
            (1f, new RandomConflictResolver()),
        };
    }
}
