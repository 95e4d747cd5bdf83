using System.Reflection;
using BrivoRo.Animo.Unity.UI;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Example
{
    /// <summary>The loading scene's objects (its file is not written): the AudioManager, IdleAnalytics and the title screen with its settings.</summary>
    public static class LoadingScene
    {
        /// <summary>The scene's objects; the title screen's object fields get plain children of their type, its confirm panels their confirm and
        /// cancel buttons, its demo notice a close button (the Demo button opens it), its settings panel its controls.</summary>
        public static LoadingScreenController Load()
        {
            Audio();
            var go = new GameObject("LoadingScreen");
            go.SetActive(false);
            var title = go.AddComponent<LoadingScreenController>();
            (title.DoUpdate, title.LoadSceneDelay) = (true, 0.5f);
            foreach (var field in typeof(LoadingScreenController).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                var type = field.FieldType == typeof(TMPro.TMP_Text) ? typeof(TMPro.TextMeshProUGUI) : field.FieldType;
                if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                {
                    var child = MainScene.Child(go, field.Name, type != typeof(GameObject));
                    field.SetValue(title, type == typeof(GameObject) ? child : child.AddComponent(type));
                }
            }
            var settings = title.SettingsScreen;
            (settings.Animator, settings.Blocker) = (settings.gameObject.AddComponent<Animator>(), Part<Button>(settings, "Blocker"));
            settings.ControlsPanel = MainScene.Child(settings.gameObject, "Controls", false).AddComponent<ControlsPanel>();
            Controls(settings);
            Part<ClearSaveDataButton>(settings, "ClearSaveData").Text = Part<TMPro.TextMeshProUGUI>(settings, "ClearSaveDataText");
            MainScene.Child(title.InstallConsent, "ConsentButton").AddComponent<Button>().onClick.AddListener(title.OnConsentProvided);
            MainScene.Child(title.RestartDisclaimer, "ConfirmButton").AddComponent<Button>().onClick.AddListener(title.OnRestartGame);
            MainScene.Child(title.QuitConfirmPanel, "ConfirmButton").AddComponent<Button>().onClick.AddListener(Application.Quit);
            Closes(title.RestartDisclaimer, "CancelButton");
            Closes(title.QuitConfirmPanel, "CancelButton");
            Closes(title.DemoDisclaimer, "CloseButton");
            title.DemoButton.onClick.AddListener(() => title.DemoDisclaimer.SetActive(true));
            go.SetActive(true);
            return title;
        }

        /// <summary>The AudioManager with its emitters, and IdleAnalytics on its object, which it keeps across scene loads. Each scene holds
        /// one; a copy destroys itself where one is kept.</summary>
        public static void Audio()
        {
            var audio = new GameObject("AudioManager");
            audio.SetActive(false);
            MainScene.Set(audio.AddComponent<AudioManager>(), ("MusicEmitter", audio.AddComponent<StudioEventEmitter>()),
                ("AmbianceEmitter", audio.AddComponent<StudioEventEmitter>()), ("Speed2XAudioEvent", audio.AddComponent<StudioEventEmitter>()),
                ("Speed4XAudioEvent", audio.AddComponent<StudioEventEmitter>()));
            audio.AddComponent<IdleAnalytics>();
            audio.SetActive(true);
        }

        /// <summary>A settings panel's controls, the title's and the main canvas's alike: music slider, sound toggle, full screen, exit and the
        /// button that opens its controls page.</summary>
        public static void Controls(SettingsPanel settings)
        {
            Part<AudioBusSlider>(settings, "Music").Slider = Part<Slider>(settings, "MusicSlider");
            var sound = Part<Toggle>(settings, "SoundButton");
            sound.gameObject.AddComponent<Animator>();
            Part<SoundToggle>(settings, "Sound").ToggleButton = sound;
            Part<ToggleFullScreenButton>(settings, "FullScreen");
            Part<ExitGameButton>(settings, "Exit");
            Part<ShowControlsButton>(settings, "ShowControls");
        }

        /// <summary>A button of <paramref name="panel"/> that hides it.</summary>
        public static void Closes(GameObject panel, string button) =>
            MainScene.Child(panel, button).AddComponent<Button>().onClick.AddListener(() => panel.SetActive(false));

        private static T Part<T>(Component parent, string name) where T : Component => MainScene.Child(parent.gameObject, name).AddComponent<T>();
    }
}
