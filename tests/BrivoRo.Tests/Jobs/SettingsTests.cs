/*
 * Tests the title screen's settings panel as loaded from the loading scene. The first test changes
 * the music volume and the mute state, toggles full screen twice, and closes the controls panel
 * and then the settings panel through the blocker. It then requests quit and restarts without
 * clearing data to check which settings remain. The second test fills save data and clicks the
 * clear button three times. The first click asks for confirmation, after the second the data is
 * still intact, and the third resets the name, tutorial state, unlocks and levels to their
 * defaults.
 */
using System.Linq;
using BrivoRo.Animo.Unity.UI;
using Unity.Services.Analytics;
using UnityEngine;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Job 16: the settings panel (as the title screen holds it, without AnimoUI) and its buttons.</summary>
    public class SettingsTests
    {
        /// <summary>The loading scene with its title screen's settings panel open.</summary>
        private static SettingsPanel OpenSettings()
        {
            // The panel is shown by setting IsShowing directly, not through a button.
            var panel = Example.LoadingScene.Load().SettingsScreen;
            panel.IsShowing = true;
            return panel;
        }

        [Fact]
        public void VolumesOutliveARestartAndButtonsDoWhatTheySay()
        {
            GameFixture.StartGame();
            var panel = OpenSettings();
            GameFixture.RunFrames(1);
            // The first AudioBusSlider in the panel drives the music bus, and its default value is
            // 1.
            var music = panel.GetComponentInChildren<AudioBusSlider>().Slider;
            Assert.Equal(1f, music.value);
            // A slider value of 0.25 reaches the audio manager's bus volume at once, without
            // running a frame.
            music.value = 0.25f;
            Assert.Equal(0.25f, AudioManager.Instance.GetBusVolume("bus:/Music"));

            var sound = panel.GetComponentInChildren<SoundToggle>().ToggleButton;
            sound.isOn = false;
            GameFixture.RunFrames(1);
            Assert.True(AudioManager.IsMuted);
            // The toggle's animator IsOn bool follows the mute state.
            Assert.False(sound.GetComponent<Animator>().GetBool(Animator.StringToHash("IsOn")));
            // Unmuted elsewhere, the toggle follows and reports no click of its own.
            int Reports() { lock (AnalyticsService.RecordedEvents) return AnalyticsService.RecordedEvents.Count(e => e.Name == "soundToggle"); }
            var reports = Reports();
            AudioManager.IsMuted = false;
            GameFixture.RunFrames(1);
            Assert.True(sound.isOn && sound.GetComponent<Animator>().GetBool(Animator.StringToHash("IsOn")));
            Assert.Equal(reports, Reports());
            // The sound is muted again before the restart, yet the restart below finds it unmuted
            // while the 0.25 volume remains.
            sound.isOn = false;

            var fullScreen = panel.GetComponentInChildren<ToggleFullScreenButton>().Button;
            var mode = Screen.fullScreenMode;
            fullScreen.onClick.Invoke();
            Assert.NotEqual(mode, Screen.fullScreenMode);
            fullScreen.onClick.Invoke();
            Assert.Equal(mode, Screen.fullScreenMode);

            panel.ControlsPanel.IsShowing = true;
            // The first blocker click only closes the open controls panel; the second closes the
            // settings panel itself.
            panel.Blocker.onClick.Invoke();
            Assert.False(panel.ControlsPanel.IsShowing);
            Assert.True(panel.IsShowing);
            panel.Blocker.onClick.Invoke();
            Assert.False(panel.IsShowing);

            panel.GetComponentInChildren<ExitGameButton>().Button.onClick.Invoke();
            // The exit button only sets the engine host's quit request, which is what is checked
            // here.
            Assert.True(EngineHost.QuitRequested);

            // With clearData false, the saved settings survive the restart.
            GameFixture.StartGame(clearData: false);
            panel = OpenSettings();
            Assert.False(AudioManager.IsMuted);
            Assert.Equal(0.25f, panel.GetComponentInChildren<AudioBusSlider>().Slider.value);
        }

        [Fact]
        public void TheThirdClearClickWipesTheSaveDataAndRebuildsTheDefaults()
        {
            GameFixture.StartGame();
            var library = AnimoSystem.Library;
            var intro = library.IntroCharacter.Id;
            CommonSaveData.SetCharacterName(intro, "Zed");
            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            AnimoSystem.Database.Levels.Delete(library.MainIsland.SaveId);
            // The main island's level is deleted so the wipe can be seen to rebuild it.
            var clear = OpenSettings().GetComponentInChildren<ClearSaveDataButton>();

            clear.Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            // The first click turns the button text into a confirmation prompt.
            Assert.Equal("Are You Sure?", clear.Text.text);
            clear.Button.onClick.Invoke();
            Assert.Equal("Zed", CommonSaveData.GetCharacterName(intro));

            clear.Button.onClick.Invoke();
            // The third click resets the name to the character's AutonimoName, rewinds the
            // tutorial, unlocks the intro character and recreates the main island's level.
            Assert.Equal(library.IntroCharacter.AutonimoName, CommonSaveData.GetCharacterName(intro));
            Assert.Equal(TutorialStates.NotStarted, CommonSaveData.GetTutorialState());
            Assert.True(CommonSaveData.IsCharacterUnlocked(intro));
            Assert.NotNull(AnimoSystem.Database.Levels.Get(library.MainIsland.SaveId));

            // Deactivating the button resets its click count to zero.
            clear.gameObject.SetActive(false);
            Assert.Equal(0, clear.Attempts);
        }
    }
}
