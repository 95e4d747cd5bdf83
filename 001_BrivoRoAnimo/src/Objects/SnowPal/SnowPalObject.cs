/*
 * Runs the snowman actor's behaviour each step and its reactions to being hit or played to.
 * IssueIntents is the per-step entry point. It clears the one-step flags and applies any
 * ActionOverride. Otherwise it feeds the nearest character within AlertRange into UpdateState,
 * then attacks while alert or walks home while idle. Attack and MoveTowards choose one main intent
 * per step through Turn and Act. OnTargeted turns flute uses into sleep and hits into an
 * OnSnowPalHurtIntent, which ExecuteKindIntent handles by counting hits and finally transforming
 * the snowman into a large snowball.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Bat;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Flute;
using BrivoRo.Animo.Objects.LargeSnowball;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Objects.SnowPal
{
    /// <summary>
    /// A living snowman. An inert one only stands (as built from snowballs); otherwise it grows
    /// alert while characters come near, and once alert it faces the nearest one, makes a small
    /// snowball, takes aim for a step and throws it when the character stands in line ahead.
    /// Calmed down it walks back home. A hit (a thrown object, a smack, a slash, a large snowball
    /// pushed into it) hurts it (OnSnowPalHurtIntent) and makes it alert; at MaxHits it falls
    /// back into a large snowball. A flute sends it to sleep for SleepSteps steps.
    /// </summary>
    public class SnowPalObject : Actor
    {
        /// <summary>
        /// Counted by ExecuteKindIntent; the third hit turns the snowman back into a large
        /// snowball.
        /// </summary>
        public const int MaxHits = 3;
        public const int AlertRange = 4;
        public const int SleepSteps = 5;
        /// <summary>
        /// Alertness rises by 0.5 per step with a character near, so two steps (0, 0.5, 1) make the
        /// snowman alert. Falling by 0.25 per quiet step, it takes four steps to go from 1 back to
        /// 0 and idle.
        /// </summary>
        public const float AlertnessRise = 0.5f;
        public const float AlertnessFall = 0.25f;

        public enum States
        {
            Idle,
            Alert,
            Sleeping,
        }

        public enum Actions
        {
            Wait,
            MoveForward,
            TurnLeft,
            TurnRight,
            TurnAround,
            MakeSnowball,
            Throw,
        }

        [JsonProperty]
        public bool IsInert { get; set; }

        [JsonProperty]
        public int HitCount { get; set; }

        [JsonProperty]
        public Vec2Int? HomeCell { get; set; }

        [JsonProperty]
        public float Alertness { get; private set; }

        [JsonProperty]
        public States State { get; private set; }

        /// <summary>
        /// Counted down in UpdateState while sleeping; being serialised, the remaining sleep
        /// survives saving and loading.
        /// </summary>
        [JsonProperty("SleepStepsLeft")]
        private int _sleepStepsLeft;

        public bool IsSleeping => State == States.Sleeping;

        /// <summary>
        /// True in a step spent aiming the held snowball; the throw follows in the next step.
        /// </summary>
        public bool IsAiming { get; private set; }

        /// <summary>
        /// Cleared at the start of each IssueIntents call, so it stays true at most until the
        /// snowman's next step.
        /// </summary>
        public bool WasCreatedBySnowballsThisTurn { get; internal set; }

        /// <summary>
        /// An action to carry out instead of its own choice in the next step (animation tests).
        /// </summary>
        public Actions? ActionOverride { get; set; }

        protected internal override void IssueIntents(SimulationRunner runner)
        {
            // Read before clearing: IsAiming set in the previous step is what allows a throw now,
            // and clearing it means an aim lasts one step only.
            var wasAiming = IsAiming;
            IsAiming = false;
            WasCreatedBySnowballsThisTurn = false;
            // The cell at the first step becomes home for walking back when idle, unless HomeCell
            // was already set.
            HomeCell ??= Cell;
            // Off the grid the snowman does nothing, so alertness and the sleep countdown pause.
            if (!IsOnGrid) return;

            // An override runs even for an inert or sleeping snowman and replaces the normal
            // choice, including the state update, for this step.
            if (ActionOverride is { } action)
            {
                ActionOverride = null;
                Act(runner, action);
                return;
            }
            // Inert snowmen neither grow alert nor move.
            if (IsInert) return;

            var target = FindNearestCharacter(AlertRange);
            UpdateState(target != null);
            // Alert with no character in range, or sleeping, issues nothing; alertness then falls
            // each step until the snowman turns idle.
            if (State == States.Alert && target != null)
                Attack(runner, target, wasAiming);
            else if (State == States.Idle && Cell != HomeCell)
                MoveTowards(runner, HomeCell.Value - Cell);
        }

        private void UpdateState(bool isBothered)
        {
            if (State == States.Sleeping)
            {
                // Sleep lasts SleepSteps calls here and ignores characters; on waking, alertness
                // is still 0 as the flute left it.
                if (--_sleepStepsLeft <= 0) State = States.Idle;
                return;
            }
            Alertness = Math.Clamp(Alertness + (isBothered ? AlertnessRise : -AlertnessFall), 0f, 1f);
            // Between 0 and 1 the state stays as it was, so an alert snowman keeps attacking until
            // alertness falls all the way to 0.
            if (Alertness >= 1f) State = States.Alert;
            else if (Alertness <= 0f) State = States.Idle;
        }

        private void Attack(SimulationRunner runner, CharacterObject target, bool wasAiming)
        {
            var offset = target.Cell - Cell;
            // Each call does one thing, in order of need: face the target, make a snowball, aim
            // for one step, and throw on the next. Example: with the target at offset (0,3), while
            // facing forward and holding a snowball, the snowman aims now and throws next step.
            if (offset.ToUnitDirection() != Transform.Forward)
                Turn(runner, offset.ToUnitDirection());
            else if (HeldObject == null)
                Act(runner, Actions.MakeSnowball);
            else if (offset.X != 0 && offset.Z != 0 || offset.ManhattanLength > SmallSnowball.SmallSnowballObject.ThrowDistance)
                return;
            else if (wasAiming)
                Act(runner, Actions.Throw);
            else
                IsAiming = true;
        }

        private void MoveTowards(SimulationRunner runner, Vec2Int offset)
        {
            var direction = offset.ToUnitDirection();
            // Turning and walking take separate steps.
            if (direction == Transform.Forward) Act(runner, Actions.MoveForward);
            else Turn(runner, direction);
        }

        /// <summary>
        /// The world direction is turned into one relative to the current facing, as TurnIntent
        /// takes.
        /// </summary>
        private void Turn(SimulationRunner runner, Vec2Int direction) =>
            IssueMainIntent(runner, new TurnIntent(this, Transform.GetRelativeDirection(direction)));

        private void Act(SimulationRunner runner, Actions action)
        {
            switch (action)
            {
                case Actions.MoveForward:
                    IssueMainIntent(runner, new WalkIntent(this, Transform.Forward));
                    break;
                case Actions.TurnLeft:
                    IssueMainIntent(runner, new TurnIntent(this, Directions.Left));
                    break;
                case Actions.TurnRight:
                    IssueMainIntent(runner, new TurnIntent(this, Directions.Right));
                    break;
                case Actions.TurnAround:
                    IssueMainIntent(runner, new TurnIntent(this, Directions.Backward));
                    break;
                // The guards make these actions issue nothing when they cannot apply, as with
                // MakeSnowball while holding or Throw with empty hands; Wait also issues nothing.
                case Actions.MakeSnowball when HeldObject == null:
                    IssueMainIntent(runner, new CreateHeldObjectIntent(this, TypeIds.SmallSnowball));
                    break;
                case Actions.Throw when HeldObject != null:
                    IssueMainIntent(runner, new ThrowSmallSnowballIntent(HeldObject, this, Transform.Forward,
                        SmallSnowball.SmallSnowballObject.ThrowDistance));
                    break;
            }
        }

        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            switch (intent.OriginIntent)
            {
                case UseIntent { Source: FluteObject }:
                    // A flute played to a sleeping snowman fails and does not restart the
                    // countdown.
                    if (State == States.Sleeping) return false;
                    State = States.Sleeping;
                    Alertness = 0;
                    _sleepStepsLeft = SleepSteps;
                    return true;
                // Every kind of hit goes through one OnSnowPalHurtIntent, so ExecuteKindIntent
                // handles them in one place. Of pushes, only one from a large snowball counts.
                case ProjectileIntent or SmackIntent or SlashIntent or PushIntent { Source: LargeSnowballObject }:
                    return runner.Issue(new OnSnowPalHurtIntent(this, intent)).DidSucceed;
                default:
                    return false;
            }
        }

        protected internal override bool ExecuteKindIntent(KindIntent intent, SimulationRunner runner)
        {
            if (intent is not OnSnowPalHurtIntent) return false;
            HitCount++;
            // A hit wakes a sleeping snowman and makes it alert at once, skipping the gradual
            // rise.
            Alertness = 1;
            State = States.Alert;
            if (HitCount >= MaxHits)
                TransformImmediate(new LargeSnowballObject { VariantId = VariantId });
            return true;
        }
    }

    public record SnowPalInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.SnowPal;
        public override Type Type => typeof(SnowPalObject);
        public override TypeIds[] CreatesObjects => new[] { TypeIds.SmallSnowball };
        public override TypeIds[] TransformsInto => new[] { TypeIds.LargeSnowball };
        public override ObjectGroup ObjectGroup => ObjectGroup.Actors;
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => true;
        public override int MaximumBurnAmount => 0;
        public override bool IsDestroyedInDeepWater => true;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new SnowPalObject();

        public override List<(float weight, IntentConflictResolver resolver)> RegisterConflictResolvers() => new()
        {
            (1f, new RandomConflictResolver()),
        };
    }
}
