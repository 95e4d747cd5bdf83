/*
 * Checks each held tool's effect on the cells or objects in front of the character after a UseItem
 * step. An axe slash rolls a ball away and fails on an empty cell. A bat smack sends a ball in an
 * arc over raised floor. A ball can be thrown and then kicked by walking into it. A block maker
 * fills a hole, raises the floor and turns lava into ground. A brush paints over another colour,
 * and water washes the paint off. Each result is read back from the intent issued or caused by an
 * object, or from the grid itself.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Bat;
using BrivoRo.Animo.Objects.BlockMaker;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Objects.PaintBrush;
using BrivoRo.Animo.Objects.WaterGun;
using Xunit;
using static BrivoRo.Tests.Sim;
using Actions = BrivoRo.Animo.Objects.Character.CharacterObject.Actions;

namespace BrivoRo.Tests.Objects
{
    public class ItemTests
    {
        [Fact]
        public void AxeSlashRollsBallAwayAndMissesEmptyCell()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 6));
            var axe = new AxeObject();
            var character = PlaceCharacter(grid, axe);
            // The ball sits in the cell directly ahead of the character at (0, 0), which is where
            // the slash lands.
            var ball = grid.PlaceOnImmediate<BallObject>(new Vec2Int(0, 1));

            Step(character, Actions.UseItem);
            Assert.Equal(new[] { ball }, axe.FindIssuedIntent<SlashIntent>().SlashedObjects);
            Assert.NotNull(ball.FindIssuedIntent<BallRollIntent>());
            // The ball ends SlashDistance cells beyond its start at (0, 1). The slash's list of
            // hit objects holds exactly that ball.
            Assert.Equal(new Vec2Int(0, 1 + BallObject.SlashDistance), ball.Cell);

            // The ball has rolled away, so the second slash hits an empty cell and its intent does
            // not succeed.
            Step(character, Actions.UseItem);
            Assert.False(axe.FindIssuedIntent<SlashIntent>().DidSucceed);
        }

        [Fact]
        public void BatSmackSendsBallFlyingOverRaisedFloor()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 8));
            var bat = new BatObject();
            var character = PlaceCharacter(grid, bat);
            var ball = grid.PlaceOnImmediate<BallObject>(new Vec2Int(0, 1));
            // Cell (0, 3) is raised by one above the flat floor, in the ball's path.
            grid.TrySetFloorHeightImmediateAt(new Vec2Int(0, 3), 1);

            Step(character, Actions.UseItem);
            Assert.True(bat.FindIssuedIntent<SmackIntent>().DidSucceed);
            Assert.Equal(new Vec2Int(0, 1 + BallObject.SmackDistance), ball.Cell);
            // The second point of the launch path is an ArcMiddle point, so the ball travelled in
            // an arc to (0, 1 + SmackDistance).
            Assert.Equal(ProjectileIntent.PathPointTypes.ArcMiddle, ball.FindIssuedIntent<ArcLaunchIntent>().Path[1].PathPointType);
        }

        [Fact]
        public void HeldBallIsThrownAndBallInTheWayIsKicked()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 10));
            var thrown = new BallObject();
            var character = PlaceCharacter(grid, thrown);

            Step(character, Actions.UseItem);
            Assert.True(thrown.FindIssuedIntent<ThrowBallIntent>().DidSucceed);
            // The thrown ball lands ThrowDistance cells ahead and the character's hands are empty
            // afterwards.
            Assert.Equal(new Vec2Int(0, BallObject.ThrowDistance), thrown.Cell);
            Assert.Null(character.HeldObject);

            // These ThrowDistance - 1 forward steps leave the character directly behind the ball.
            // The next forward step kicks it: the character ends on the ball's old cell, and the
            // ball moves another ThrowDistance cells, to 2 * ThrowDistance.
            for (var i = 1; i < BallObject.ThrowDistance; i++) Step(character, Actions.MoveForward);
            Step(character, Actions.MoveForward);
            Assert.True(character.FindCausedIntent<KickBallIntent>(grid).DidSucceed);
            Assert.Equal(new Vec2Int(0, BallObject.ThrowDistance), character.Cell);
            Assert.Equal(new Vec2Int(0, 2 * BallObject.ThrowDistance), thrown.Cell);
        }

        [Fact]
        public void BlockMakerRaisesFloorInFrontAndCoversLava()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 3));
            // A null floor height leaves cell (0, 1) without floor. The first use builds floor
            // there at height 0, and the second use raises it to 1.
            grid.TrySetFloorHeightImmediateAt(new Vec2Int(0, 1), null);
            var blockMaker = new BlockMakerObject();
            var character = PlaceCharacter(grid, blockMaker);

            Step(character, Actions.UseItem);
            Assert.True(blockMaker.FindIssuedIntent<MakeBlockIntent>().DidSucceed);
            Assert.Equal(0, grid.GetFloorHeight(new Vec2Int(0, 1)));

            Step(character, Actions.UseItem);
            Assert.Equal(1, grid.GetFloorHeight(new Vec2Int(0, 1)));

            // A separate grid whose floor is all lava. The block maker's use turns the lava cell
            // ahead into plain ground.
            var lava = VoxelGrid.CreateFlat(new Vec2Int(1, 2), 0, GroundMaterials.Lava);
            var maker = new BlockMakerObject();
            Step(PlaceCharacter(lava, maker), Actions.UseItem);
            Assert.Equal(GroundMaterials.Ground, lava.GetGroundMaterialAt(new Vec2Int(0, 1)));
        }

        [Fact]
        public void BrushPaintsOverOtherColourAndWaterWashesPaintAway()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 3));
            grid.PlaceOnImmediate<BluePaintObject>(new Vec2Int(0, 1));
            var brush = new RedPaintBrushObject();
            var character = PlaceCharacter(grid, brush);

            Step(character, Actions.UseItem);
            Assert.True(brush.UsedIntent.DidSucceed);
            Assert.Equal(TypeIds.RedPaint, grid.GetObjectAt<PaintObject>(new Vec2Int(0, 1)).TypeId);
            // The red paint replaces the blue: a red PaintObject is found at the cell and no blue
            // paint object remains there.
            Assert.Null(grid.GetObjectAt(new Vec2Int(0, 1), TypeIds.BluePaint));

            Step(character, Actions.UseItem);
            // Painting a cell that is already red still ends in the Success state.
            Assert.Equal(Intent.States.Success, brush.UsedIntent.IntentState);

            // The brush is dropped so that the character's hands are empty when the water gun is
            // held.
            Step(character, Actions.DropItem);
            character.TryHoldImmediate(new WaterGunObject());
            Step(character, Actions.UseItem);
            Assert.Null(grid.GetObjectAt<PaintObject>(new Vec2Int(0, 1)));
        }
    }
}
