/*
 * Drives the title screen through GameFixture frames. On a fresh system with no trainer installed,
 * the screen shows the install consent; consenting runs the install while the test samples the
 * progress bar each frame, and Begin loads build index 1. The second test clicks the menu buttons
 * of an already started game and checks that skip and restart change the saved tutorial state. It
 * ends by firing the quit button it captured earlier. Both tests rely on GameFixture resetting
 * shared static state such as AnimoSystem, CommonSaveData and EngineHost before each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace BrivoRo.Tests.Game
{
    /// <summary>Job 2: the title screen's buttons and the trainer install it asks consent for.</summary>
    public class TitleScreenTests
    {
        /// <summary>
        /// Two frames let the title scene's start-up code show or hide its panels before any
        /// assertion reads them.
        /// </summary>
        private static LoadingScreenController OpenTitleScreen()
        {
            var title = Example.LoadingScene.Load();
            GameFixture.RunFrames(2);
            return title;
        }

        [Fact]
        public void ConsentInstallsTheTrainerWithProgressAndBeginLoadsTheNextScene()
        {
            // Removing the trainer is what makes StartSystem report Uninstalled, the one state in
            // which the consent panel is expected.
            GameFixture.Reset(uninstallTrainer: true);
            Assert.Equal(AnimoSystemStates.Uninstalled, GameFixture.StartSystem());
            var title = OpenTitleScreen();
            Assert.True(title.InstallConsent.activeSelf);
            Assert.Contains("No Build Info", title.BuildInfo.text);

            title.OnConsentProvided();
            var shown = new List<(string, float)>();
            // The predicate runs once per frame: it records the text and value while the bar is
            // visible, and stops once the state leaves Installing.
            GameFixture.RunUntil(() =>
            {
                if (title.InstallationBar.gameObject.activeSelf)
                {
                    shown.Add((title.InstallationText.text, title.InstallationBar.value));
                }
                return AnimoSystem.SystemState != AnimoSystemStates.Installing;
            });
            // One more frame lets the screen react to the finished install before panel visibility
            // is checked.
            GameFixture.RunFrames(1);
            Assert.Equal(AnimoSystemStates.Complete, AnimoSystem.SystemState);
            // Each step shown pairs the stand-in installer's message with its share of the bar (a busy machine may skip some).
            var steps = new[] { "Checking the system", "Creating the trainer folder", "Finding the trainer", "Checking the trainer runs",
                "Writing the configuration", "Marking the installation", "Trainer installed" };
            Assert.Contains(shown, s => s.Item2 > 0);
            // Step k, counted from one, must show k/7 on the bar; for example "Finding the
            // trainer" sits at index 2, so it must show (2+1)/7, about 0.4286. Samples at zero are
            // skipped because the bar can be visible before the first step.
            Assert.All(shown.Where(s => s.Item2 > 0), s => Assert.Equal((Array.IndexOf(steps, s.Item1) + 1) / 7f, s.Item2));
            Assert.Equal(1f, title.InstallationBar.value);
            Assert.False(title.InstallConsent.activeSelf);
            Assert.True(title.DemoDisclaimer.activeSelf);
            Assert.True(title.BeginGameButton.gameObject.activeSelf);
            Assert.False(title.ContinuegameButton.gameObject.activeSelf);

            title.BeginGameButton.onClick.Invoke();
            // The canvas group stops being interactive during the click itself, before any frame
            // runs.
            Assert.False(title.UICanvasGroup.interactable);
            GameFixture.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1);
            // Unity's bool conversion is false for a destroyed object, so this shows the title
            // controller went away with its scene while AnimoSystem.Instance survived the load.
            Assert.False(title);
            Assert.True(AnimoSystem.Instance);
        }

        [Fact]
        public void MenuButtonsOpenTheirPanelsAndSkipOrRestartSetTheTutorial()
        {
            // StartGame leaves the system installed, so opening the title shows the demo
            // disclaimer rather than the consent panel.
            GameFixture.StartGame();
            var title = OpenTitleScreen();
            Assert.True(title.DemoDisclaimer.activeSelf);
            // The first Button found in the disclaimer dismisses it, and two frames let it close.
            title.DemoDisclaimer.GetComponentInChildren<Button>().onClick.Invoke();
            GameFixture.RunFrames(2);
            Assert.False(title.DemoDisclaimer.activeSelf);
            Assert.True(title.DemoButton.gameObject.activeSelf);
            title.DemoButton.onClick.Invoke();
            Assert.True(title.DemoDisclaimer.activeSelf);
            Assert.True(title.SkipTutorialButton.gameObject.activeSelf);
            Assert.False(title.RestartFromBeginningButton.gameObject.activeSelf);

            title.OptionsButton.onClick.Invoke();
            Assert.True(title.SettingsScreen.IsShowing);
            title.CreditsButton.onClick.Invoke();
            Assert.True(title.CreditsScreen.activeSelf);
            title.ExitButton.onClick.Invoke();
            Assert.True(title.QuitConfirmPanel.activeSelf);
            // Captured while the panel is open, because GetComponentInChildren skips inactive
            // children by default.
            var quit = title.QuitConfirmPanel.GetComponentInChildren<Button>();

            // Skipping writes CompletedAll to the save at once, but the swap to Continue and
            // Restart only shows after a frame.
            title.SkipTutorialButton.onClick.Invoke();
            Assert.Equal(TutorialStates.CompletedAll, CommonSaveData.GetTutorialState());
            GameFixture.RunFrames(1);
            Assert.True(title.ContinuegameButton.gameObject.activeSelf);
            Assert.True(title.RestartFromBeginningButton.gameObject.activeSelf);
            Assert.False(title.SkipTutorialButton.gameObject.activeSelf);

            title.RestartFromBeginningButton.onClick.Invoke();
            Assert.True(title.RestartDisclaimer.activeSelf);
            // The name is changed first so that the later check proves the restart put back the
            // character's AutonimoName.
            CommonSaveData.SetCharacterName(AnimoSystem.Library.IntroCharacter.Id, "Renamed");
            title.RestartDisclaimer.GetComponentInChildren<Button>().onClick.Invoke();
            Assert.Equal(TutorialStates.NotStarted, CommonSaveData.GetTutorialState());
            Assert.Equal(AnimoSystem.Library.IntroCharacter.AutonimoName, CommonSaveData.GetCharacterName(AnimoSystem.Library.IntroCharacter.Id));
            // The restart also leaves a level entry stored under the main island's SaveId.
            Assert.NotNull(AnimoSystem.Database.Levels.Get(AnimoSystem.Library.MainIsland.SaveId));
            GameFixture.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1);
            // The quit button is clicked after the scene change, and EngineHost records the
            // request.
            quit.onClick.Invoke();
            Assert.True(EngineHost.QuitRequested);
        }
    }
}
