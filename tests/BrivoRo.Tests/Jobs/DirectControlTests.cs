/*
 * Adds a PlayerCharacterController to the intro Animo on the main level and presses keys through
 * the input system. Each BeforeStep call hands over one queued action, and returns IdleTurn when
 * nothing is queued. Keys are ignored before OnSetActive(true) and again after OnSetActive(false).
 * The controlled character then takes whatever action is put in its NextAction on the following
 * level step.
 */
using UnityEngine.InputSystem;
using Xunit;
using Actions = BrivoRo.Animo.Objects.Character.CharacterObject.Actions;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Job 19: keys queue one action per step for the Animo a PlayerCharacterController drives.</summary>
    public class DirectControlTests
    {
        /// <summary>
        /// All keys are pressed before any is released, so the keys in one call count as held
        /// together; a frame then lets the input be read.
        /// </summary>
        private static void Tap(params UnityEngine.InputSystem.Controls.KeyControl[] keys)
        {
            foreach (var key in keys) key.Press();
            foreach (var key in keys) key.Release();
            GameFixture.RunFrames(1);
        }

        [Fact]
        public void KeysQueueOneActionPerStepForTheControlledAnimo()
        {
            GameFixture.StartGame();
            var level = MainScene.Load(true).Level;
            var animo = level.Controller.GetCharacterBehaviour(PrefabLibrary.Instance.IntroCharacter.Id);
            MainScene.MoveToCentre(animo.Character);
            var player = animo.gameObject.AddComponent<PlayerCharacterController>();
            // The binding group is set before Initialize, to the keyboard-and-mouse scheme that
            // the taps use.
            Ui.Set(player, "BindingGroup", "Keyboard&Mouse");
            player.Initialize(animo);
            var keys = Keyboard.current;

            Tap(keys.wKey);
            Assert.NotEqual(Actions.MoveForward, player.BeforeStep()); // not enabled yet
            player.OnSetActive(true);
            Tap(keys.aKey, keys.wKey);
            Assert.Equal(Actions.MoveForward, player.BeforeStep()); // a move wins over a turn
            // A and W in the same tap queue only the move; the very next call already returns
            // IdleTurn, so the turn is dropped.
            Assert.Equal(Actions.IdleTurn, player.BeforeStep());
            Tap(keys.sKey);
            Assert.Equal(Actions.MoveBackwards, player.BeforeStep());
            Tap(keys.spaceKey);
            Assert.Equal(Actions.UseItem, player.BeforeStep());
            Tap(keys.eKey);
            Assert.Equal(Actions.Interact, player.BeforeStep());

            // Each step the controlled Animo takes the queued action, then idles until the next key.
            var right = animo.Character.Transform.Right;
            Tap(keys.dKey);
            animo.Character.NextAction = player.BeforeStep();
            GameFixture.RunFrames(1, level.StepDelay);
            Assert.Equal(Actions.TurnRight, animo.Character.ActionTaken);
            // Turning right makes the old right vector the new forward one.
            Assert.Equal(right, animo.Character.Transform.Forward);
            // Nothing is queued any more, so this step idles.
            animo.Character.NextAction = player.BeforeStep();
            GameFixture.RunFrames(1, level.StepDelay);
            Assert.Equal(Actions.IdleTurn, animo.Character.ActionTaken);

            player.OnSetActive(false);
            Tap(keys.wKey);
            // After OnSetActive(false), W is ignored and BeforeStep gives IdleTurn.
            Assert.Equal(Actions.IdleTurn, player.BeforeStep());
        }
    }
}
