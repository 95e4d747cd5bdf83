/*
 * Defines the Movement reward category and its two rewards, which share one MovementReward class
 * and differ only in direction. At a step's start, CaptureStepStart records the character's cell
 * and the cells of every object the target matches. At the step's end, EvaluateOnStepEnd compares
 * the distance to the nearest target before and after the step, using only those recorded cells.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Rewards.Categories
{
    /// <summary>
    /// Rewards for where a character goes: a step counts when it ends nearer to (MoveTowards) or
    /// farther from (MoveAway) the nearest target than it began, measured in walking distance to
    /// where the targets stood at the step's start.
    /// </summary>
    public class MovementRewards : RewardCategory
    {
        public const string Id = "Movement";

        public static readonly MovementReward MoveTowards = new MovementReward(Id, "MoveTowards", towards: true);
        public static readonly MovementReward MoveAway = new MovementReward(Id, "MoveAway", towards: false);

        /// <summary>
        /// Passes null in the slot where the Dog and BlockMaker categories pass a TypeIds.
        /// </summary>
        public MovementRewards() : base(Id, null, MoveTowards, MoveAway) { }
    }

    public class MovementReward : TargetedReward
    {
        private readonly bool _towards;

        public MovementReward(string categoryId, string rewardId, bool towards)
            : base(categoryId, rewardId, RewardTargetTypes.Object, RewardTargetTypes.Character)
        {
            _towards = towards;
        }

        private record StepStart(Vec2Int Cell, List<Vec2Int> TargetCells);

        public override object CaptureStepStart(CharacterObject character, RewardTarget? target)
        {
            // A null result leaves nothing to compare, and EvaluateOnStepEnd then returns false.
            if (target is not { } t || !character.IsOnGrid) return null;
            var cells = new List<Vec2Int>();
            foreach (var gridObject in character.Grid.Objects)
                if (gridObject.IsOnGrid && t.Matches(gridObject, character))
                    cells.Add(gridObject.Cell);
            return cells.Count == 0 ? null : new StepStart(character.Cell, cells);
        }

        public override bool EvaluateOnStepEnd(CharacterObject character, RewardTarget? target, object stepStart)
        {
            if (stepStart is not StepStart start || !character.IsOnGrid) return false;
            var before = Distance(start.Cell, start.TargetCells);
            var after = Distance(character.Cell, start.TargetCells);
            // The comparison is strict, so an unchanged distance earns neither reward. For
            // example, with targets at (3,0) and (0,5), moving from (0,0) to (1,0) takes the
            // distance from 3 to 2, so MoveTowards holds.
            return _towards ? after < before : after > before;
        }

        private static int Distance(Vec2Int from, List<Vec2Int> cells)
        {
            var nearest = int.MaxValue;
            foreach (var cell in cells)
                nearest = Math.Min(nearest, (cell - from).ManhattanLength);
            return nearest;
        }
    }
}
