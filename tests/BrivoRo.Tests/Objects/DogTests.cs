/*
 * Exercises the dog through the character's actions and the simulation steps. The character pets
 * the dog unless a flute has put it to sleep. A thrown ball starts a play state in which the dog
 * catches or fetches the ball and drops it in front of its partner. A forced move can take the dog
 * down a step, but its own forward move cannot climb one. Each test builds a small flat grid,
 * places the objects facing each other and checks the intents and state after each Step.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Ball;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Objects.Flute;
using Xunit;
using static BrivoRo.Tests.Sim;
using Actions = BrivoRo.Animo.Objects.Character.CharacterObject.Actions;

namespace BrivoRo.Tests.Objects
{
    public class DogTests
    {
        [Fact]
        public void CharacterPetsDogUnlessItSleeps()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 2));
            var character = PlaceCharacter(grid, new Vec2Int(0, 0));
            // The dog faces Back, towards the character at (0, 0), so the two face each other
            // across adjacent cells.
            var dog = Place(grid, new DogObject(), new Vec2Int(0, 1), Directions.Back);

            Step(character, Actions.Interact);
            var pet = character.FindCausedIntent<PetDogIntent>(grid);
            Assert.True(pet.DidSucceed && pet.Source == dog);
            Assert.Equal(character, dog.ActorOfInterest);

            // The current held object is released first, so the character's hands are empty before
            // the flute is held.
            character.ReleaseHeldObjectImmediate();
            character.TryHoldImmediate(new FluteObject());
            Step(character, Actions.UseItem);
            Assert.True(dog.IsSleeping);
            Step(character, Actions.Interact);
            // The same Interact that succeeded before now yields a PetDogIntent that did not
            // succeed, because the dog is asleep.
            Assert.False(character.FindCausedIntent<PetDogIntent>(grid).DidSucceed);
        }

        [Fact]
        public void ThrownBallStartsGameAndDogCatchesIt()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 6));
            var character = PlaceCharacter(grid, new Vec2Int(0, 0));
            var ball = new BallObject();
            character.TryHoldImmediate(ball);
            // With the dog two cells ahead, the throw is caught in the same step: the dog holds
            // the ball, enters Playing and takes the thrower as its play partner.
            var dog = Place(grid, new DogObject(), new Vec2Int(0, 2), Directions.Back);

            Step(character, Actions.UseItem);
            Assert.Equal(ball, dog.HeldObject);
            Assert.Equal(DogObject.States.Playing, dog.State);
            Assert.True(dog.DidTransitionState);
            Assert.Equal(character, dog.PlayPartner);
        }
        [Fact]
        public void DogFetchesThrownBallAndDropsItInFrontOfPartner()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 8));
            var character = PlaceCharacter(grid, new Vec2Int(0, 0));
            var ball = new BallObject();
            character.TryHoldImmediate(ball);
            var dog = Place(grid, new DogObject(), new Vec2Int(0, 6), Directions.Back);
            // The dog's first action is fixed to Wait, so it does not react on the throw step, and
            // the following steps can be traced cell by cell.
            dog.firstActionOverride = DogObject.Actions.Wait;

            Step(character, Actions.UseItem);
            Assert.Equal(DogObject.States.Playing, dog.State);
            Step(character, Actions.None);
            var move = Assert.IsType<DogMoveIntent>(dog.MainIntent);
            // Trace: the dog starts at (0, 6) facing back and moves forward to (0, 4), holds the
            // ball one step later, and two steps after that stands at (0, 2). It has then let go
            // of the ball at (0, 1), the cell between itself and the character at (0, 0).
            Assert.Equal(DogMoveIntent.DogMoveResults.MovedForward, move.nextMoveIntent.MoveResult);
            Assert.Equal(new Vec2Int(0, 4), dog.Cell);
            Step(character, Actions.None);
            Assert.Equal(ball, dog.HeldObject);
            Step(character, Actions.None);
            Step(character, Actions.None);
            Assert.Null(dog.HeldObject);
            Assert.Equal(new Vec2Int(0, 1), ball.Cell);
            Assert.Equal(new Vec2Int(0, 2), dog.Cell);
        }

        [Fact]
        public void ForcedDogStepsDownButDoesNotClimb()
        {
            // Every cell starts at floor height 1, and cell (0, 1) is then lowered to 0. The dog
            // at (0, 0) therefore stands one level above the cell ahead of it.
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 4), 1);
            grid.TrySetFloorHeightImmediateAt(new Vec2Int(0, 1), 0);
            var dog = Place(grid, new DogObject(), new Vec2Int(0, 0), Directions.Forward);

            // The forced move into the lower cell resolves as TeleportedDescend on the dog's main
            // intent.
            dog.ForceMove(new Vec2Int(0, 1), false);
            grid.SimulationRunner.Simulate();
            Assert.Equal(DogMoveIntent.DogMoveResults.TeleportedDescend, ((DogMoveIntent)dog.MainIntent).MoveResult);

            // From (0, 1) at height 0, the cell ahead, (0, 2), is at height 1. The dog's own
            // forward move fails and leaves it where it was.
            dog.firstActionOverride = DogObject.Actions.MoveForward;
            grid.SimulationRunner.Simulate();
            Assert.Equal(DogMoveIntent.DogMoveResults.Failed, ((DogMoveIntent)dog.MainIntent).MoveResult);
            Assert.Equal(new Vec2Int(0, 1), dog.Cell);
        }
    }
}
