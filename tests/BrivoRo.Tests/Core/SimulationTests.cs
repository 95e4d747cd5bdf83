/*
 * Drives simulation steps on small flat voxel grids and checks the intents that characters record.
 * The cases cover walking and turning, blocked and fatal moves, grabbing and using a shovel, two
 * walkers contending for one cell, and observer callbacks. Each test builds its own grid and
 * places characters with the Sim helper PlaceCharacter. It then either calls Step for one
 * character, or sets NextAction on several and calls SimulationRunner.Simulate once so their moves
 * resolve in the same step. Results are read afterwards from MainIntent, Cell, Direction and the
 * runner's StepIntents.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Obstacle;
using BrivoRo.Animo.Objects.Shovel;
using Xunit;
using static BrivoRo.Tests.Sim;
using Actions = BrivoRo.Animo.Objects.Character.CharacterObject.Actions;

namespace BrivoRo.Tests.Core
{
    public class SimulationTests
    {
        [Fact]
        public void MoveActionsWalkForwardAndTurn()
        {
            // A 5 by 5 flat grid with the character in the middle cell leaves room to move one
            // cell in any direction without reaching an edge.
            var grid = VoxelGrid.CreateFlat(new Vec2Int(5, 5));
            var character = PlaceCharacter(grid, new Vec2Int(2, 2));

            // Up walks one cell in the facing direction, here from (2,2) to (2,3). The action is
            // consumed, so NextAction is null afterwards, and it is kept as ActionTaken.
            Step(character, Actions.Up);
            Assert.Equal(new Vec2Int(2, 3), character.Cell);
            Assert.True(character.MainIntent is WalkIntent { MoveResult: MoveResults.Success, DidSucceed: true });
            Assert.Null(character.NextAction);
            Assert.Equal(Actions.Up, character.ActionTaken);

            // Unlike Up, Right only turns the character to face Right. Down from Right gives a
            // half turn to Left, and TurnLeft from Left gives Back, so these actions are relative
            // to the current facing.
            Step(character, Actions.Right);
            Assert.Equal(Directions.Right, character.Direction);
            Assert.True(character.MainIntent is TurnIntent { Direction: Directions.Right });
            Step(character, Actions.Down);
            Assert.Equal(Directions.Left, character.Direction);
            Step(character, Actions.TurnLeft);
            Assert.Equal(Directions.Back, character.Direction);
            // Facing Back, MoveForward walks from (2,3) back to (2,2), undoing the first step.
            Step(character, Actions.MoveForward);
            Assert.Equal(new Vec2Int(2, 2), character.Cell);

            // IdleTurn records no main intent and leaves the cell unchanged.
            Step(character, Actions.IdleTurn);
            Assert.Null(character.MainIntent);
            Assert.Equal(new Vec2Int(2, 2), character.Cell);
        }

        [Fact]
        public void WalkIsBlockedByHighTerrainAndOccupiersAndFallsOverAir()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(5, 5));
            // Three characters on row 0 each walk Up into a different hazard: a floor raised to 2
            // at (0,1), an obstacle at (2,1), and a cell at (4,1) whose floor height is set to
            // null.
            var climber = PlaceCharacter(grid, new Vec2Int(0, 0));
            var bumper = PlaceCharacter(grid, new Vec2Int(2, 0), id: 2);
            var faller = PlaceCharacter(grid, new Vec2Int(4, 0), id: 3);
            grid.TrySetFloorHeightImmediateAt(new Vec2Int(0, 1), 2);
            grid.PlaceOnImmediate<ObstacleObject>(new Vec2Int(2, 1));
            grid.TrySetFloorHeightImmediateAt(new Vec2Int(4, 1), null);

            // Setting all three actions before one Simulate resolves them together in a single
            // step.
            climber.NextAction = bumper.NextAction = faller.NextAction = Actions.Up;
            grid.SimulationRunner.Simulate();

            Assert.Equal(new Vec2Int(0, 0), climber.Cell);
            Assert.True(climber.MainIntent is WalkIntent { MoveResult: MoveResults.Blocked, DidSucceed: false });
            Assert.Equal(new Vec2Int(2, 0), bumper.Cell);
            Assert.True(bumper.MainIntent is WalkIntent { MoveResult: MoveResults.Blocked });
            // Walking off into the floorless cell destroys the faller, and its OnDestroyedIntent
            // is the last intent the runner recorded for the step.
            Assert.True(faller.IsDestroyed);
            Assert.IsType<OnDestroyedIntent>(grid.SimulationRunner.StepIntents[^1]);

            // Lowering the raised cell to 1 lets the same walk succeed with a MoveDelta.Y of 1, so
            // a rise of one unit is walkable and a rise of two is blocked.
            grid.TrySetFloorHeightImmediateAt(new Vec2Int(0, 1), 1);
            Step(climber, Actions.Up);
            Assert.Equal(1, ((WalkIntent)climber.MainIntent).MoveDelta.Y);
        }

        [Fact]
        public void HandActionsGrabUseAndDrop()
        {
            // Floor height 1 gives the shovel something to dig, so its use can be seen as the
            // faced cell dropping to 0.
            var grid = VoxelGrid.CreateFlat(new Vec2Int(5, 5), 1);
            var character = PlaceCharacter(grid, new Vec2Int(2, 2));

            // With nothing in front, GrabItem reports NothingToGrab, and UseItem with empty hands
            // gives an OnUseNothingIntent instead of a UseIntent.
            Step(character, Actions.GrabItem);
            Assert.True(character.MainIntent is GrabIntent { Result: GrabIntent.Results.NothingToGrab });
            Step(character, Actions.UseItem);
            Assert.IsType<OnUseNothingIntent>(character.MainIntent);

            var shovel = grid.PlaceOnImmediate<ShovelObject>(new Vec2Int(2, 3));
            // Grabbing takes the shovel from the faced cell (2,3) into HeldObject and off the
            // grid.
            Step(character, Actions.GrabItem);
            Assert.Same(shovel, character.HeldObject);
            Assert.False(shovel.IsOnGrid);
            Assert.True(character.MainIntent is GrabIntent { Result: GrabIntent.Results.Success });

            // The UseIntent names the shovel as Source and the character as User, and the same
            // instance is stored on the shovel as UsedIntent.
            Step(character, Actions.UseItem);
            Assert.True(character.MainIntent is UseIntent { DidSucceed: true } use && use.Source == shovel && use.User == character);
            Assert.Same(character.MainIntent, shovel.UsedIntent);
            Assert.Same(shovel, character.UsedItem);
            Assert.Equal(0, grid.GetFloorHeight(new Vec2Int(2, 3)));

            // Dropping puts the shovel back on the faced cell, while LastTurnHeldObject still
            // reports what was held before this step.
            Step(character, Actions.DropItem);
            Assert.Null(character.HeldObject);
            Assert.Same(shovel, character.LastTurnHeldObject);
            Assert.Equal(new Vec2Int(2, 3), shovel.Cell);
            Assert.True(shovel.IsOnGrid);
        }

        [Fact]
        public void TwoCharactersClaimingOneCellAreResolvedToOneWinner()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(5, 5));
            // South faces Forward from (2,1) and north faces Back from (2,3), so Up walks each of
            // them toward the shared cell (2,2) in the same step.
            var south = PlaceCharacter(grid, new Vec2Int(2, 1), Directions.Forward);
            var north = PlaceCharacter(grid, new Vec2Int(2, 3), Directions.Back, 2);

            south.NextAction = north.NextAction = Actions.Up;
            grid.SimulationRunner.Simulate();

            // The test does not fix which character wins, so it finds the winner from the
            // positions. The loser's walk ends as Failed in the Fail state, which differs from the
            // Blocked result given by terrain or an obstacle.
            var winner = south.Cell == new Vec2Int(2, 2) ? south : north;
            var loser = winner == south ? north : south;
            Assert.Equal(new Vec2Int(2, 2), winner.Cell);
            Assert.True(loser.MainIntent is WalkIntent { MoveResult: MoveResults.Failed, IntentState: Intent.States.Fail });
            Assert.NotEqual(new Vec2Int(2, 2), loser.Cell);
        }

        [Fact]
        public void ObserversHearWhatACharacterCausedThroughReactions()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(5, 5));
            var character = PlaceCharacter(grid, new Vec2Int(2, 2), id: 7);
            // The crystal sits in the cell the character walks into, and the observer is added
            // straight to the runner's observers list before the step.
            var crystal = grid.PlaceOnImmediate<CrystalObject>(new Vec2Int(2, 3));
            var observer = new RecordingObserver();
            grid.SimulationRunner.observers.Add(observer);

            Step(character, Actions.Up);

            // Walking onto the crystal collects and destroys it. The same collect intent is found
            // from the character as its cause and from the crystal as its issuer.
            Assert.True(crystal.IsDestroyed);
            var collect = character.FindCausedIntent<CollectCrystalIntent>(grid);
            Assert.Same(character, collect.Collector);
            Assert.Same(collect, crystal.FindIssuedIntent<CollectCrystalIntent>());
            // BeforeStep clears the list, so it holds exactly this step in order: the walk, the
            // collect reaction, the crystal's destruction, then the After marker.
            Assert.Equal(new[] { "WalkIntent", "CollectCrystalIntent", "OnDestroyedIntent", "After" }, observer.Heard);
            // Searching another, empty grid finds nothing, so the caused-intent lookup only
            // searches the grid passed to it.
            Assert.Null(character.FindCausedIntent<CollectCrystalIntent>(VoxelGrid.CreateFlat(new Vec2Int(1, 1))));
        }

        /// <summary>
        /// Records intent type names per step, so the order of executed intents can be compared as
        /// strings.
        /// </summary>
        private class RecordingObserver : ISimulationObserver
        {
            public List<string> Heard { get; } = new List<string>();

            public void BeforeStep(SimulationRunner runner) => Heard.Clear();
            public void OnIntentExecuted(CharacterObject character, Intent intent) => Heard.Add(intent.GetType().Name);
            public void AfterStep(SimulationRunner runner) => Heard.Add("After");
        }
    }
}
