/*
 * Checks how plants change form in response to planting, steps, water, trampling and the axe. Each
 * change is followed through TransformedInto, from the old object to the object that replaced it.
 * A seed is planted as a sprout that grows into a flower. Water grows a tree sprout into a tree
 * and a tree into a fruit tree. Trampling wilts a flower and water revives it. A flower held in
 * the hands wilts after a fixed number of steps. The axe knocks the fruit off a fruit tree and
 * then chops the tree down.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Objects.FlowerSeed;
using BrivoRo.Animo.Objects.FlowerSprout;
using BrivoRo.Animo.Objects.Tree;
using BrivoRo.Animo.Objects.TreeFruit;
using BrivoRo.Animo.Objects.TreeSprout;
using BrivoRo.Animo.Objects.TreeWithFruits;
using BrivoRo.Animo.Objects.WaterGun;
using BrivoRo.Animo.Objects.WiltedFlower;
using Xunit;
using static BrivoRo.Tests.Sim;

namespace BrivoRo.Tests.Objects
{
    public class PlantTests
    {
        [Fact]
        public void UsedSeedIsPlantedInFrontAndGrowsIntoFlower()
        {
            // The ground is grass on which the seed is planted.
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 3), 0, GroundMaterials.Grass);
            var seed = new FlowerSeedObject();
            var character = PlaceCharacter(grid, seed);

            character.NextAction = CharacterObject.Actions.UseItem;
            Step(grid);
            // Using the seed plants it in the cell ahead and takes it out of the character's
            // hands; its transformed form is the sprout at (0, 1).
            Assert.True(seed.WasPlanted);
            Assert.Null(character.HeldObject);
            var sprout = Assert.IsType<FlowerSproutObject>(seed.TransformedInto);
            Assert.Equal(new Vec2Int(0, 1), sprout.Cell);

            // The planting step plus StepsToGrow - 1 more steps are enough for the sprout to
            // become a FlowerObject.
            Step(grid, FlowerSproutObject.StepsToGrow - 1);
            Assert.IsType<FlowerObject>(sprout.TransformedInto);
        }

        [Fact]
        public void WaterGrowsSproutsIntoTreesAndTreesIntoFruitTrees()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 3));
            var character = PlaceCharacter(grid, new WaterGunObject());
            var sprout = grid.PlaceOnImmediate<TreeSproutObject>(new Vec2Int(0, 1));

            character.NextAction = CharacterObject.Actions.UseItem;
            Step(grid);
            var tree = Assert.IsType<TreeObject>(sprout.TransformedInto);
            // The sprout is the object recorded as sprayed, and the tree it became is sprayed on
            // the next use.
            Assert.Contains(sprout, character.FindCausedIntent<SprayWaterIntent>(grid).SprayedObjects);

            character.NextAction = CharacterObject.Actions.UseItem;
            Step(grid);
            Assert.IsType<TreeWithFruitsObject>(tree.TransformedInto);
        }

        [Fact]
        public void TrampledFlowerWiltsAndWaterRevivesIt()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 3));
            var character = PlaceCharacter(grid, null);
            var flower = grid.PlaceOnImmediate<FlowerObject>(new Vec2Int(0, 1));

            // The character walks onto the flower at (0, 1), which turns it into a
            // WiltedFlowerObject.
            character.NextAction = CharacterObject.Actions.Up;
            Step(grid);
            var wilted = Assert.IsType<WiltedFlowerObject>(flower.TransformedInto);

            foreach (var action in new[] { CharacterObject.Actions.Up, CharacterObject.Actions.Down })
            {
                character.NextAction = action;
                Step(grid);
            }
            character.TryHoldImmediate(new WaterGunObject());
            character.NextAction = CharacterObject.Actions.UseItem;
            Step(grid);
            // The water gun's spray turns the wilted flower back into a FlowerObject.
            Assert.IsType<FlowerObject>(wilted.TransformedInto);
        }

        [Fact]
        public void PickedFlowerWiltsInItsHoldersHands()
        {
            // A one-cell grid with nothing else on it, so only the passing steps act on the held
            // flower.
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 1));
            var flower = new FlowerObject();
            var character = PlaceCharacter(grid, flower);

            grid.SimulationRunner.Simulate();
            // One step lowers the wilt countdown from StepsToWilt to StepsToWilt - 1. The next
            // StepsToWilt - 1 steps run it down to the point where the flower wilts.
            Assert.Equal(FlowerObject.StepsToWilt - 1, flower.StepsBeforeFlowerWilts);
            Step(grid, FlowerObject.StepsToWilt - 1);
            Assert.IsType<WiltedFlowerObject>(character.HeldObject);
            // The wilted flower takes the flower's place in the character's hands and is the
            // object the flower transformed into.
            Assert.Same(character.HeldObject, flower.TransformedInto);
        }

        [Fact]
        public void AxeShakesFruitOffFruitTreeThenChopsTheTree()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(2, 2));
            var character = PlaceCharacter(grid, new AxeObject());
            var fruitTree = grid.PlaceOnImmediate<TreeWithFruitsObject>(new Vec2Int(0, 1));

            character.NextAction = CharacterObject.Actions.UseItem;
            Step(grid);
            var tree = Assert.IsType<TreeObject>(fruitTree.TransformedInto);
            // The first swing replaces the fruit tree with a plain tree and leaves a fruit at (1,
            // 1), next to the tree's cell.
            Assert.NotNull(grid.GetObjectAt<TreeFruitObject>(new Vec2Int(1, 1)));

            character.NextAction = CharacterObject.Actions.UseItem;
            Step(grid);
            // The second swing at the plain tree destroys it.
            Assert.True(tree.IsDestroyed);
        }
    }
}
