/*
 * Covers the snow objects' interactions. Snow from a heap is thrown to hurt a snow pal. Two large
 * snowballs pushed together build a snow pal. A large snowball smashed on an almost-defeated snow
 * pal defeats it. An alert snow pal makes a snowball, aims and throws it at a character in line. A
 * flute puts a snow pal to sleep. An inert snow pal is used where its own actions must not
 * interfere. The outcomes are read from hit counts, states, transformed objects and the intents
 * the character caused.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Flute;
using BrivoRo.Animo.Objects.LargeSnowball;
using BrivoRo.Animo.Objects.SmallSnowball;
using BrivoRo.Animo.Objects.SnowballHeap;
using BrivoRo.Animo.Objects.SnowPal;
using Xunit;
using static BrivoRo.Tests.Sim;
using Actions = BrivoRo.Animo.Objects.Character.CharacterObject.Actions;

namespace BrivoRo.Tests.Objects
{
    public class SnowTests
    {
        [Fact]
        public void HeapGivesSnowballThatHurtsSnowPalAndBreaks()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(2, 5));
            grid.PlaceOnImmediate<SnowballHeapObject>(new Vec2Int(1, 0));
            // The character faces Right, towards the heap at (1, 0), so Interact takes a small
            // snowball from it.
            var character = PlaceCharacter(grid, new Vec2Int(0, 0), Directions.Right);
            var snowPal = Place(grid, new SnowPalObject { IsInert = true }, new Vec2Int(0, 3), Directions.Back);

            Step(character, Actions.Interact);
            var snowball = Assert.IsType<SmallSnowballObject>(character.HeldObject);

            // Turning left makes the character face forward along column 0, where the snow pal
            // stands at (0, 3).
            Step(character, Actions.TurnLeft);
            Step(character, Actions.UseItem);
            Assert.Equal(1, snowPal.HitCount);
            Assert.NotNull(character.FindCausedIntent<OnSnowPalHurtIntent>(grid));
            // One throw records one hit on the snow pal, causes a hurt intent, and destroys the
            // snowball.
            Assert.True(snowball.IsDestroyed);
        }

        [Fact]
        public void LargeSnowballPushedOntoAnotherBuildsSnowPal()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 4));
            var character = PlaceCharacter(grid, new Vec2Int(0, 0));
            var top = grid.PlaceOnImmediate<LargeSnowballObject>(new Vec2Int(0, 1));
            var bottom = grid.PlaceOnImmediate<LargeSnowballObject>(new Vec2Int(0, 2));

            // Walking forward pushes the large snowball at (0, 1) onto the one at (0, 2). The
            // pushed ball is destroyed and the lower one becomes an inert snow pal.
            Step(character, Actions.MoveForward);
            Assert.True(top.IsDestroyed);
            var snowPal = Assert.IsType<SnowPalObject>(bottom.TransformedInto);
            Assert.True(snowPal.WasCreatedBySnowballsThisTurn && snowPal.IsInert);
            var created = new List<OnCreatedIntent>();
            character.FindCausedIntents(grid, false, created);
            // The intents the character caused are gathered into the list; one of them records the
            // new snow pal's creation.
            Assert.Contains(created, it => it.Source == snowPal);
        }

        [Fact]
        public void LargeSnowballSmashedOnSnowPalDefeatsItAtLastHit()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 4));
            var character = PlaceCharacter(grid, new Vec2Int(0, 0));
            var ball = grid.PlaceOnImmediate<LargeSnowballObject>(new Vec2Int(0, 1));
            var snowPal = Place(grid, new SnowPalObject { IsInert = true }, new Vec2Int(0, 2), Directions.Back);
            // One hit short of MaxHits, so the smashing snowball is the final hit.
            snowPal.HitCount = SnowPalObject.MaxHits - 1;

            Step(character, Actions.MoveForward);
            Assert.True(ball.IsDestroyed);
            // The defeated snow pal turns into an object of the LargeSnowball type, and the
            // destruction of the pushed ball is found among the character's caused intents.
            Assert.Equal(TypeIds.LargeSnowball, snowPal.TransformedInto.TypeId);
            Assert.NotNull(character.FindCausedIntent<OnDestroyedIntent>(grid, it => it.Source == ball));
        }

        [Fact]
        public void AlertSnowPalMakesSnowballAimsAndThrowsAtCharacterInLine()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 5));
            var character = PlaceCharacter(grid, new Vec2Int(0, 0));
            // An active snow pal three cells ahead, facing the character.
            var snowPal = Place(grid, new SnowPalObject { IsInert = false }, new Vec2Int(0, 3), Directions.Back);

            // Trace, one step each: Idle, then Alert with a snowball being made, then aiming, then
            // the throw. The thrown small snowball ends up in the character's hands.
            Step(character, Actions.None);
            Assert.Equal(SnowPalObject.States.Idle, snowPal.State);
            Step(character, Actions.None);
            Assert.Equal(SnowPalObject.States.Alert, snowPal.State);
            Assert.IsType<CreateHeldObjectIntent>(snowPal.MainIntent);
            Step(character, Actions.None);
            Assert.True(snowPal.IsAiming);
            Step(character, Actions.None);
            Assert.IsType<ThrowSmallSnowballIntent>(snowPal.MainIntent);
            Assert.IsType<SmallSnowballObject>(character.HeldObject);
        }

        [Fact]
        public void FluteLullsSnowPalToSleep()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(1, 5));
            var character = PlaceCharacter(grid, new Vec2Int(0, 0));
            character.TryHoldImmediate(new FluteObject());
            var snowPal = Place(grid, new SnowPalObject { IsInert = false }, new Vec2Int(0, 3), Directions.Back);

            Step(character, Actions.UseItem);
            Assert.True(snowPal.IsSleeping);
            Assert.True(character.HeldObject.UsedIntent.DidSucceed);
            Step(character, Actions.None);
            // Once asleep, the snow pal has no main intent on the next step.
            Assert.Null(snowPal.MainIntent);
        }
    }
}
