using BrivoRo.Animo.Unity.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Job 16: the settings panel (as the title screen holds it, without AnimoUI) and its buttons.</summary>
    public class SettingsTests
    {
        private static T Button<T>(Transform parent) where T : AnimoButtonElement
        {
            var element = Ui.Make<T>(typeof(T).Name, parent, false);
            element.Button = element.gameObject.AddComponent<Button>();
            element.gameObject.SetActive(true);
            return element;
        }

        private static SettingsPanel MakePanel()
        {
            var panel = Ui.Make<SettingsPanel>("Settings", null, false);
            panel.Animator = panel.gameObject.AddComponent<Animator>();
            panel.Blocker = Ui.Make<Button>("Blocker", panel.transform);
            panel.ControlsPanel = Ui.Make<ControlsPanel>("Controls", panel.transform, false);
            var slider = Ui.Make<Slider>("MusicSlider", panel.transform);
            Ui.Make<AudioBusSlider>("Music", panel.transform, true, ("Slider", slider));
            var toggle = Ui.Make<Toggle>("SoundButton", panel.transform);
            toggle.gameObject.AddComponent<Animator>();
            Ui.Make<SoundToggle>("Sound", panel.transform, true, ("ToggleButton", toggle));
            Button<ToggleFullScreenButton>(panel.transform);
            Button<ExitGameButton>(panel.transform);
            Button<UrlButton>(panel.transform).Url = "https://example.org/";
            Button<ClearSaveDataButton>(panel.transform).Text = Ui.Make<TextMeshProUGUI>("Text", panel.transform);
            panel.gameObject.SetActive(true);
            panel.IsShowing = true;
            return panel;
        }

        [Fact]
        public void VolumesOutliveARestartAndButtonsDoWhatTheySay()
        {
            GameFixture.StartGame();
            Example.LoadingScene.Load();
            var panel = MakePanel();
            GameFixture.RunFrames(1);
            var music = panel.GetComponentInChildren<AudioBusSlider>().Slider;
            Assert.Equal(1f, music.value);
            music.value = 0.25f;
            Assert.Equal(0.25f, AudioManager.Instance.GetBusVolume("bus:/Music"));

            var sound = panel.GetComponentInChildren<SoundToggle>().ToggleButton;
            sound.isOn = false;
            GameFixture.RunFrames(1);
            Assert.True(AudioManager.IsMuted);
            Assert.False(sound.GetComponent<Animator>().GetBool(Animator.StringToHash("IsOn")));

            var fullScreen = panel.GetComponentInChildren<ToggleFullScreenButton>().Button;
            var mode = Screen.fullScreenMode;
            fullScreen.onClick.Invoke();
            Assert.NotEqual(mode, Screen.fullScreenMode);
            fullScreen.onClick.Invoke();
            Assert.Equal(mode, Screen.fullScreenMode);

            panel.ControlsPanel.IsShowing = true;
            panel.Blocker.onClick.Invoke();
            Assert.False(panel.ControlsPanel.IsShowing);
            Assert.True(panel.IsShowing);
            panel.Blocker.onClick.Invoke();
            Assert.False(panel.IsShowing);

            panel.GetComponentInChildren<ExitGameButton>().Button.onClick.Invoke();
            Assert.True(EngineHost.QuitRequested);

            GameFixture.StartGame(clearData: false);
            Example.LoadingScene.Load();
            Assert.False(AudioManager.IsMuted);
            Assert.Equal(0.25f, MakePanel().GetComponentInChildren<AudioBusSlider>().Slider.value);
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
            var clear = MakePanel().GetComponentInChildren<ClearSaveDataButton>();

            clear.Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            Assert.Equal("Are You Sure?", clear.Text.text);
            clear.Button.onClick.Invoke();
            Assert.Equal("Zed", CommonSaveData.GetCharacterName(intro));

            clear.Button.onClick.Invoke();
            Assert.Equal(library.IntroCharacter.AutonimoName, CommonSaveData.GetCharacterName(intro));
            Assert.Equal(TutorialStates.NotStarted, CommonSaveData.GetTutorialState());
            Assert.True(CommonSaveData.IsCharacterUnlocked(intro));
            Assert.NotNull(AnimoSystem.Database.Levels.Get(library.MainIsland.SaveId));

            clear.gameObject.SetActive(false);
            Assert.Equal(0, clear.Attempts);
        }
    }
}
