using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.HeuristicAI;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Objects.Character
{
    /// <summary>
    /// A character's step: its NextAction (or its heuristic's, for an autonimo) becomes its
    /// MainIntent. A stunned character skips one step; a helpless one (in deep water) cannot act.
    /// </summary>
    public partial class CharacterObject
    {
        /// <summary>
        /// Conditions a character can be in, which state rewards name. The tutorial offers Water and
        /// checks it as InDanger: one state, standing in water of any depth or on lava.
        /// </summary>
        public enum States
        {
            None,
            Water,
            InDanger = Water,
        }

        /// <summary>
        /// The action the next Simulate carries out; consumed (set back to null) by it.
        /// </summary>
        public Actions? NextAction { get; set; }

        /// <summary>
        /// The action carried out in the last step.
        /// </summary>
        public Actions ActionTaken { get; private set; }

        [JsonProperty]
        public bool ForceHeuristicBehaviour { get; set; }

        [JsonProperty]
        public HeuristicBehaviours HeuristicBehaviour { get; set; }

        /// <summary>
        /// Steps still to skip after a hit.
        /// </summary>
        [JsonProperty]
        public int StunnedSteps { get; private set; }

        public bool IsStunned => StunnedSteps > 0;

        /// <summary>
        /// The item used in the last step (held, or used on the grid), null when none was.
        /// </summary>
        public GridObject UsedItem { get; private set; }

        /// <summary>
        /// The item the character keeps using step after step (a sprayer it used last step).
        /// </summary>
        public GridObject ContinuousUseItem { get; private set; }

        /// <summary>
        /// True when the last step's use went on with the item in continuous use.
        /// </summary>
        public bool DidContinueUse { get; private set; }

        public bool IsInDeepWater => IsOnGrid && Grid.GetGroundMaterialAt(Cell) == GroundMaterials.DeepWater;
        public bool IsInShallowWater => IsOnGrid && Grid.GetGroundMaterialAt(Cell) == GroundMaterials.Water;

        /// <summary>
        /// A character in deep water cannot act until it is lifted out.
        /// </summary>
        public bool IsHelpless => IsInDeepWater;

        public bool IsInState(States state) => state switch
        {
            States.Water => IsInShallowWater || IsHelpless || IsOnGrid && Grid.GetGroundMaterialAt(Cell) == GroundMaterials.Lava,
            _ => false,
        };

        public void UnstunImmediate() => StunnedSteps = 0;

        /// <summary>
        /// Whether a character can walk from a cell to its neighbour: the neighbour has a floor at
        /// most WalkIntent.MaxClimb higher, holds no occupier, and the start is not deep water.
        /// </summary>
        public static bool CanWalkThrough(VoxelGrid grid, Vec2Int from, Vec2Int to)
        {
            var floor = grid.GetFloorHeight(to);
            if (floor == null || floor.Value - grid.GetSurfaceHeight(from) > WalkIntent.MaxClimb) return false;
            if (grid.GetGroundMaterialAt(from) == GroundMaterials.DeepWater) return false;
            foreach (var other in grid.GetObjectsAt(to))
                if (other.Info.IsOccupier && other.Cell != from)
                    return false;
            return true;
        }

        /// <summary>
        /// Moves the character (on its grid) to a cell where it can stand, keeping its facing.
        /// </summary>
        public bool TryMoveImmediate(Vec2Int cell)
        {
            if (!IsOnGrid || !Grid.CanPlace(this, cell)) return false;
            Grid.MoveImmediate(this, cell, Direction);
            return true;
        }

        /// <summary>
        /// Places the character on a grid at a cell, or, when findNearestFreeCell is set and the
        /// cell is taken, at the nearest cell where it can stand.
        /// </summary>
        public bool TryAddToGridImmediate(VoxelGrid grid, Vec2Int cell, bool findNearestFreeCell)
        {
            if (grid == null || Grid != null) return false;
            if (!findNearestFreeCell) return grid.PlaceOnImmediate(this, cell);
            foreach (var offset in GridUtils.IterateByDistance(System.Math.Max(grid.Size.X, grid.Size.Z)))
            {
                var candidate = cell + offset;
                if (grid.IsInRange(candidate) && grid.GetGroundMaterialAt(candidate) != GroundMaterials.DeepWater &&
                    grid.PlaceOnImmediate(this, candidate))
                    return true;
            }
            return false;
        }

        protected internal override void IssueIntents(SimulationRunner runner)
        {
            var action = NextAction ?? (ForceHeuristicBehaviour ? HeuristicBehaviour.PickAction(this) : Actions.None);
            NextAction = null;
            ActionTaken = action;
            var continuing = ContinuousUseItem;
            ContinuousUseItem = null;
            UsedItem = null;
            DidContinueUse = false;

            if (!IsOnGrid || IsHelpless) return;
            if (IsStunned)
            {
                StunnedSteps--;
                return;
            }

            switch (action)
            {
                case Actions.Up:
                case Actions.MoveForward:
                    IssueMainIntent(runner, new WalkIntent(this, Transform.Forward));
                    break;
                case Actions.Right:
                case Actions.TurnRight:
                    IssueMainIntent(runner, new TurnIntent(this, Directions.Right));
                    break;
                case Actions.Left:
                case Actions.TurnLeft:
                    IssueMainIntent(runner, new TurnIntent(this, Directions.Left));
                    break;
                case Actions.Down:
                case Actions.TurnAround:
                case Actions.MoveBackwards:
                    IssueMainIntent(runner, new TurnIntent(this, Directions.Backward));
                    break;
                case Actions.GrabItem:
                case Actions.Grab:
                case Actions.Interact:
                    Interact(runner, continuing);
                    break;
                case Actions.DropItem:
                    Drop(runner);
                    break;
                case Actions.UseItem:
                case Actions.Use:
                    Use(runner, HeldObject ?? GetFrontObject(it => it.Info.IsUsableOnGrid), continuing);
                    break;
            }
        }

        /// <summary>
        /// Interacting: what the object in front offers (pet, tap, gift), else grab what lies in
        /// front (or underfoot), swapping; else use the held item; else a grab at nothing.
        /// </summary>
        private void Interact(SimulationRunner runner, GridObject continuing)
        {
            using var front = Grid.GetObjectsAt(Transform.FrontCell).GetPooledCopy();
            front.List.Sort((a, b) => b.Info.UsePriority.CompareTo(a.Info.UsePriority));
            foreach (var obj in front.List)
                if (obj.CreateInteractIntent(this) is { } interaction)
                {
                    IssueMainIntent(runner, interaction);
                    return;
                }

            var grabbable = FindGrabbable(front.List) ?? FindGrabbable(Grid.GetObjectsAt(Cell));
            if (grabbable != null)
                IssueMainIntent(runner, new GrabIntent(this, grabbable));
            else if (HeldObject != null)
                Use(runner, HeldObject, continuing);
            else
                IssueMainIntent(runner, new GrabIntent(this, null));
        }

        private HoldableObject FindGrabbable(IReadOnlyList<GridObject> objects)
        {
            foreach (var obj in objects)
                if (obj != this && obj is HoldableObject { IsBeingHeld: false } holdable && obj.Info.IsGrabbable)
                    return holdable;
            return null;
        }

        private void Use(SimulationRunner runner, GridObject item, GridObject continuing)
        {
            if (item == null)
            {
                IssueMainIntent(runner, new OnUseNothingIntent(this));
                return;
            }
            UsedItem = item;
            DidContinueUse = item == continuing;
            IssueMainIntent(runner, item.CreateUseIntent(this));
        }

        /// <summary>
        /// Puts the held item down in front, or underfoot when the front cell cannot take it.
        /// </summary>
        private void Drop(SimulationRunner runner)
        {
            if (HeldObject is not { } held) return;
            var cell = Grid.CanPlace(held, Transform.FrontCell) ? Transform.FrontCell : Cell;
            IssueMainIntent(runner, held.CreateDropIntent(this, cell));
        }

        private GridObject GetFrontObject(System.Func<GridObject, bool> predicate)
        {
            GridObject best = null;
            foreach (var obj in Grid.GetObjectsAt(Transform.FrontCell))
                if (predicate(obj) && (best == null || obj.Info.UsePriority > best.Info.UsePriority))
                    best = obj;
            return best;
        }

        protected internal override void OnStepEnd(SimulationRunner runner)
        {
            if (UsedItem is { IsUsedContinuously: true } item && item.UsedIntent is { DidSucceed: true } && !item.WasDestroyedOrTransformed)
                ContinuousUseItem = item;
        }

        /// <summary>
        /// Aimed at: a character with free hands catches a holdable object flying at it; otherwise
        /// a hit makes it flinch (dropping what it holds) and stuns it for its next step.
        /// </summary>
        protected internal override bool OnTargeted(OnTargetedIntent intent, SimulationRunner runner)
        {
            if (intent.OriginIntent is ProjectileIntent { Source: HoldableObject flying } && HeldObject == null && flying.Info.IsGrabbable)
            {
                MainIntent = runner.Issue(new OnCatchIntent(this, flying, intent));
                return MainIntent.DidSucceed;
            }
            MainIntent = runner.Issue(new FlinchIntent(this, intent));
            StunnedSteps = 1;
            return true;
        }

        /// <summary>
        /// A character holding an item gives it to this one.
        /// </summary>
        public override Intent CreateInteractIntent(CharacterObject user) =>
            user.HeldObject is { } item && user != this ? new GiftIntent(user, item, this) : null;
    }
}
