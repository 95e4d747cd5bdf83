/*
 * Checks that Wiggle moves objects, characters and floor blocks only within its amount on a 9 by 9
 * grid at height 3, then how EndConditions decide that an episode is over.
 */
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Obstacle;
using Xunit;

namespace BrivoRo.Tests.Data
{
    public class LevelDataTests
    {
        [Fact]
        public void WigglesMoveWithinTheirAmountAndEndConditionsEndEpisodes()
        {
            var grid = VoxelGrid.CreateFlat((9, 9), 3);
            var character = new CharacterObject(1, 0);
            grid.PlaceOnImmediate(character, new Vec2Int(4, 4));
            var crystal = grid.PlaceOnImmediate<CrystalObject>((2, 2));
            var wall = grid.PlaceOnImmediate<ObstacleObject>((6, 6));

            // With chance 1, the crystal moves between 0.5 and 1 cells and the character up to 2,
            // while the obstacle stays at (6,6) and all three remain on the grid.
            new Wiggle(1f, 1).WiggleObjects(grid);
            new Wiggle(1f, 2).WiggleCharacters(grid);
            Assert.InRange(crystal.Cell.DistanceTo((2, 2)), 0.5f, 1f);
            Assert.InRange(character.Cell.DistanceTo((4, 4)), 0.5f, 2f);
            Assert.Equal(new Vec2Int(6, 6), wall.Cell);
            Assert.Equal(3, grid.Objects.Count(it => it.IsOnGrid));

            // With amount 2, every height stays within 3 ± 2 and at least one changes; the crystal
            // rides its floor to the new height.
            new Wiggle(1f, 2).WiggleBlocks(grid);
            var heights = Enumerable.Range(0, 81).Select(i => grid.GetFloorHeight((i / 9, i % 9)).Value).ToArray();
            Assert.All(heights, it => Assert.InRange(it, 1, 5));
            Assert.Contains(heights, it => it != 3);
            Assert.Equal(grid.GetFloorHeight(crystal.Cell), crystal.Position.Y);

            // Met at step 10 but not at 9, met once no crystal is left, and with no required
            // objects met only after the last character leaves the grid.
            var ends = new EndConditions { StepLimit = 10, RequiredObjects = { TypeIds.Crystal } };
            Assert.False(ends.IsMet(grid, 9));
            Assert.True(ends.IsMet(grid, 10));
            crystal.DestroyImmediate();
            Assert.True(ends.IsMet(grid, 0));
            ends.RequiredObjects.Clear();
            Assert.False(ends.IsMet(grid, 0));
            grid.RemoveFromGridImmediate(character);
            Assert.True(ends.IsMet(grid, 0));
        }
    }
}
