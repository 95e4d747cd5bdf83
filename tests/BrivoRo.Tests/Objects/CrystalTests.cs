/*
 * Checks that a character collects the crystal in front of it either by walking onto it (Up) or by
 * grabbing it. It also checks that the one resulting collect intent is found both from the
 * character that caused it and from the crystal that issued it.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using Xunit;

namespace BrivoRo.Tests.Objects
{
    public class CrystalTests
    {
        [Theory]
        [InlineData(CharacterObject.Actions.Up)]
        [InlineData(CharacterObject.Actions.GrabItem)]
        public void CrystalIsCollectedByWalkingOntoItOrInteracting(CharacterObject.Actions action)
        {
            // The grid is one cell wide and two long. The character starts at (0, 0) facing
            // forward and the crystal sits at (0, 1), the cell ahead, so both inline actions reach
            // it in a single step.
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 2));
            var character = new CharacterObject(1, 0);
            grid.PlaceOnImmediate(character, new GridTransform(Vec3Int.Zero, Directions.Forward));
            var crystal = grid.PlaceOnImmediate<CrystalObject>(new Vec2Int(0, 1));

            character.NextAction = action;
            grid.SimulationRunner.Simulate();

            Assert.True(crystal.IsDestroyed);
            var collect = character.FindCausedIntent<CollectCrystalIntent>(grid);
            Assert.Same(character, collect.Collector);
            // Assert.Same rather than Equal: both lookups must return the very same intent object.
            Assert.Same(collect, crystal.FindIssuedIntent<CollectCrystalIntent>());
        }
    }
}
