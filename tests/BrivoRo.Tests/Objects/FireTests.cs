/*
 * Covers fire behaviour on small flat grids. Fire on a tree spreads to the next tree but not onto
 * bare ground. It burns the first tree away and then dies out. A flamethrower's spray lights a
 * torch that keeps burning without being destroyed until a water gun puts it out. The torch test
 * swaps the character's held item between its two uses.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Flamethrower;
using BrivoRo.Animo.Objects.Torch;
using BrivoRo.Animo.Objects.Tree;
using BrivoRo.Animo.Objects.WaterGun;
using Xunit;
using static BrivoRo.Tests.Sim;

namespace BrivoRo.Tests.Objects
{
    public class FireTests
    {
        [Fact]
        public void FireSpreadsToWhatBurnsBurnsItUpAndDiesDown()
        {
            // The grid is a row of four cells. Trees stand at (0, 0) and (1, 0), the fire starts
            // on the first tree, and (2, 0) is empty, so spread is only possible along the trees.
            var grid = VoxelGrid.CreateFlat(new Vec2Int(4, 1));
            var first = grid.PlaceOnImmediate<TreeObject>(new Vec2Int(0, 0));
            grid.PlaceOnImmediate<TreeObject>(new Vec2Int(1, 0));
            grid.PlaceOnImmediate<FireObject>(new Vec2Int(0, 0));

            Step(grid);
            Assert.NotNull(grid.GetObjectAt<FireObject>(new Vec2Int(1, 0)));
            Assert.Null(grid.GetObjectAt<FireObject>(new Vec2Int(2, 0)));

            // The step count comes from a fresh TreeInfo's MaximumBurnAmount minus one. After
            // these steps the tree that held the fire is asserted to be destroyed.
            Step(grid, new TreeInfo().MaximumBurnAmount - 1);
            Assert.True(first.IsDestroyed);

            // A further MaximumIntensity steps leave no fire at the starting cell once its tree is
            // gone.
            Step(grid, FireObject.MaximumIntensity);
            Assert.Null(grid.GetObjectAt<FireObject>(new Vec2Int(0, 0)));
        }

        [Fact]
        public void SprayedFireLightsTorchForGoodUntilWaterPutsItOut()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 4));
            var flamethrower = new FlamethrowerObject();
            var character = PlaceCharacter(grid, flamethrower);
            var torch = grid.PlaceOnImmediate<TorchObject>(new Vec2Int(0, 2));

            character.NextAction = CharacterObject.Actions.UseItem;
            Step(grid);
            Assert.True(torch.IsLit);
            // The spray's end position is the torch's cell, (0, 2), at height 0. The torch two
            // cells ahead is therefore reached in one use.
            Assert.Equal(new Vec3Int(0, 0, 2), flamethrower.EndPosition);
            Assert.True(flamethrower.FindIssuedIntent<SprayFireIntent>().DidSucceed);

            // Twenty more steps without any action: the torch stays lit and is not burned away.
            Step(grid, 20);
            Assert.True(torch.IsLit);
            Assert.False(torch.IsDestroyed);

            character.ReleaseHeldObjectImmediate();
            character.TryHoldImmediate(new WaterGunObject());
            character.NextAction = CharacterObject.Actions.UseItem;
            Step(grid);
            Assert.False(torch.IsLit);
        }
    }
}
