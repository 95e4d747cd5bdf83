using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.HeuristicAI
{
    /// <summary>
    /// What an autonimo (a character with ForceHeuristicBehaviour) does instead of asking a model:
    /// Idle stands still; Wander walks forward while the cell ahead is safe to walk into, and
    /// otherwise turns to a random side.
    /// </summary>
    public enum HeuristicBehaviours
    {
        Idle,
        Wander,
    }

    public static class HeuristicBehavioursExtensions
    {
        public static CharacterObject.Actions PickAction(this HeuristicBehaviours behaviour, CharacterObject character) => behaviour switch
        {
            HeuristicBehaviours.Idle => CharacterObject.Actions.IdleTurn,
            HeuristicBehaviours.Wander => Wander(character),
            _ => throw new ArgumentOutOfRangeException(nameof(behaviour), behaviour, null),
        };

        private static CharacterObject.Actions Wander(CharacterObject character)
        {
            var grid = character.Grid;
            var front = character.Transform.FrontCell;
            var isSafe = grid != null
                         && CharacterObject.CanWalkThrough(grid, character.Cell, front)
                         && grid.GetGroundMaterialAt(front) is not (GroundMaterials.DeepWater or GroundMaterials.Lava);
            if (isSafe && Random.Shared.Next(4) != 0) return CharacterObject.Actions.MoveForward;
            return Random.Shared.Next(2) == 0 ? CharacterObject.Actions.TurnLeft : CharacterObject.Actions.TurnRight;
        }
    }
}
