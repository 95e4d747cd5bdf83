using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using Xunit;

namespace BrivoRo.Tests
{
    /// <summary>Places objects on a core grid and runs its steps, for the simulation and object tests.</summary>
    internal static class Sim
    {
        /// <summary>Every cell of the grid, row by row.</summary>
        public static IEnumerable<Vec2Int> Cells(VoxelGrid grid) =>
            Enumerable.Range(0, grid.Size.X * grid.Size.Z).Select(i => new Vec2Int(i % grid.Size.X, i / grid.Size.X));

        public static T Place<T>(VoxelGrid grid, T obj, Vec2Int cell, Directions facing) where T : GridObject
        {
            Assert.True(grid.PlaceOnImmediate(obj, new GridTransform(grid.GetSurfacePosition(cell), facing)));
            return obj;
        }

        public static CharacterObject PlaceCharacter(VoxelGrid grid, Vec2Int cell, Directions facing = Directions.Forward, int id = 1) =>
            Place(grid, new CharacterObject(id, 0), cell, facing);

        /// <summary>A character facing forward that holds held (when given).</summary>
        public static CharacterObject PlaceCharacter(VoxelGrid grid, HoldableObject held, Vec2Int cell = default)
        {
            var character = PlaceCharacter(grid, cell);
            if (held != null) Assert.True(character.TryHoldImmediate(held));
            return character;
        }

        public static void Step(CharacterObject character, CharacterObject.Actions action)
        {
            character.NextAction = action;
            character.Grid.SimulationRunner.Simulate();
        }

        public static void Step(VoxelGrid grid, int steps = 1)
        {
            for (var i = 0; i < steps; i++) grid.SimulationRunner.Simulate();
        }
    }
}
