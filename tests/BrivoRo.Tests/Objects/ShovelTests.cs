/*
 * Checks that a shovel used on a flat grid of height 1 digs out the raised block in the cell ahead
 * and brings that floor down to 0. A second use, with no block left to dig, fails and leaves no
 * recorded block position.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Shovel;
using Xunit;

namespace BrivoRo.Tests.Objects
{
    public class ShovelTests
    {
        [Fact]
        public void ShovelDigsTheBlockInFrontDownToGroundLevel()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 2), 1);
            var character = new CharacterObject(1, 0);
            // The position's middle component is the height, so the character stands on cell (0,
            // 0) at height 1, level with the floor.
            grid.PlaceOnImmediate(character, new GridTransform(new Vec3Int(0, 1, 0), Directions.Forward));
            var shovel = new ShovelObject();
            character.TryHoldImmediate(shovel);

            character.NextAction = CharacterObject.Actions.UseItem;
            grid.SimulationRunner.Simulate();
            Assert.Equal(0, grid.GetFloorHeight(new Vec2Int(0, 1)));
            // The dug block is recorded at height 1 in cell (0, 1), the cell ahead.
            Assert.Equal(new Vec3Int(0, 1, 1), shovel.DestroyedBlockPosition);

            character.NextAction = CharacterObject.Actions.UseItem;
            grid.SimulationRunner.Simulate();
            Assert.Equal(0, grid.GetFloorHeight(new Vec2Int(0, 1)));
            Assert.Null(shovel.DestroyedBlockPosition);
            // The floor ahead is already at 0. Nothing is dug, the position goes back to null and
            // the use intent fails.
            Assert.False(shovel.UsedIntent.DidSucceed);
        }
    }
}
