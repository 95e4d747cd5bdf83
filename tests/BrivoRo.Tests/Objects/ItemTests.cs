using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Bat;
using BrivoRo.Animo.Objects.BlockMaker;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Paint;
using BrivoRo.Animo.Objects.PaintBrush;
using BrivoRo.Animo.Objects.WaterGun;
using Xunit;
using Actions = BrivoRo.Animo.Objects.Character.CharacterObject.Actions;

namespace BrivoRo.Tests.Objects
{
    public class ItemTests
    {
        private static CharacterObject Place(VoxelGrid grid, HoldableObject held, Vec2Int cell = default)
        {
            var character = new CharacterObject(1, 0);
            Assert.True(grid.PlaceOnImmediate(character, new GridTransform(grid.GetSurfacePosition(cell), Directions.Forward)));
            if (held != null) Assert.True(character.TryHoldImmediate(held));
            return character;
        }

        private static void Step(CharacterObject character, Actions action)
        {
            character.NextAction = action;
            character.Grid.SimulationRunner.Simulate();
        }

        [Fact]
        public void AxeSlashRollsBallAwayAndMissesEmptyCell()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 6));
            var axe = new AxeObject();
            var character = Place(grid, axe);
            var ball = grid.PlaceOnImmediate<BallObject>(new Vec2Int(0, 1));

            Step(character, Actions.UseItem);
            Assert.Equal(new[] { ball }, axe.FindIssuedIntent<SlashIntent>().SlashedObjects);
            Assert.NotNull(ball.FindIssuedIntent<BallRollIntent>());
            Assert.Equal(new Vec2Int(0, 1 + BallObject.SlashDistance), ball.Cell);

            Step(character, Actions.UseItem);
            Assert.False(axe.FindIssuedIntent<SlashIntent>().DidSucceed);
        }

        [Fact]
        public void BatSmackSendsBallFlyingOverRaisedFloor()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 8));
            var bat = new BatObject();
            var character = Place(grid, bat);
            var ball = grid.PlaceOnImmediate<BallObject>(new Vec2Int(0, 1));
            grid.TrySetFloorHeightImmediateAt(new Vec2Int(0, 3), 1);

            Step(character, Actions.UseItem);
            Assert.True(bat.FindIssuedIntent<SmackIntent>().DidSucceed);
            Assert.Equal(new Vec2Int(0, 1 + BallObject.SmackDistance), ball.Cell);
            Assert.Equal(ProjectileIntent.PathPointTypes.ArcMiddle, ball.FindIssuedIntent<ArcLaunchIntent>().Path[1].PathPointType);
        }

        [Fact]
        public void HeldBallIsThrownAndBallInTheWayIsKicked()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 10));
            var thrown = new BallObject();
            var character = Place(grid, thrown);

            Step(character, Actions.UseItem);
            Assert.True(thrown.FindIssuedIntent<ThrowBallIntent>().DidSucceed);
            Assert.Equal(new Vec2Int(0, BallObject.ThrowDistance), thrown.Cell);
            Assert.Null(character.HeldObject);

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
            grid.TrySetFloorHeightImmediateAt(new Vec2Int(0, 1), null);
            var blockMaker = new BlockMakerObject();
            var character = Place(grid, blockMaker);

            Step(character, Actions.UseItem);
            Assert.True(blockMaker.FindIssuedIntent<MakeBlockIntent>().DidSucceed);
            Assert.Equal(0, grid.GetFloorHeight(new Vec2Int(0, 1)));

            Step(character, Actions.UseItem);
            Assert.Equal(1, grid.GetFloorHeight(new Vec2Int(0, 1)));

            var lava = VoxelGrid.CreateFlat(new Vec2Int(1, 2), 0, GroundMaterials.Lava);
            var maker = new BlockMakerObject();
            Step(Place(lava, maker), Actions.UseItem);
            Assert.Equal(GroundMaterials.Ground, lava.GetGroundMaterialAt(new Vec2Int(0, 1)));
        }

        [Fact]
        public void BrushPaintsOverOtherColourAndWaterWashesPaintAway()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 3));
            grid.PlaceOnImmediate<BluePaintObject>(new Vec2Int(0, 1));
            var brush = new RedPaintBrushObject();
            var character = Place(grid, brush);

            Step(character, Actions.UseItem);
            Assert.True(brush.UsedIntent.DidSucceed);
            Assert.Equal(TypeIds.RedPaint, grid.GetObjectAt<PaintObject>(new Vec2Int(0, 1)).TypeId);
            Assert.Null(grid.GetObjectAt(new Vec2Int(0, 1), TypeIds.BluePaint));

            Step(character, Actions.UseItem);
            Assert.Equal(Intent.States.Success, brush.UsedIntent.IntentState);

            Step(character, Actions.DropItem);
            character.TryHoldImmediate(new WaterGunObject());
            Step(character, Actions.UseItem);
            Assert.Null(grid.GetObjectAt<PaintObject>(new Vec2Int(0, 1)));
        }
    }
}
