// Stand-in for the Unity engine (Application, PlayerPrefs, Screen, Cursor); not the real thing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13 }
    public enum FullScreenMode { FullScreenWindow, Windowed }
    public enum CursorLockMode { None }
    public enum CursorMode { Auto }

    public static class Application
    {
        /// <summary>
        /// Fixed true here, as isEditor below is fixed false; Unity reports the real play and
        /// editor state.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>The folder named by BRIVORO_DATA_PATH, else ~/.brivoro; created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("BRIVORO_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".brivoro");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only logs the URL; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"OpenURL: {url}");

        public static void Quit()
        {
            EngineHost.ForEachBehaviour("OnApplicationQuit", _ => true);
            EngineHost.QuitRequested = true;
        }
    }

    /// <summary>Preferences kept in playerprefs.json under the persistent data path, read and written on each access.</summary>
    public static class PlayerPrefs
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        private static Dictionary<string, float> Load()
            => File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, float>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, float>() : new Dictionary<string, float>();

        public static float GetFloat(string key, float defaultValue) => Load().TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetFloat(string key, float value)
        {
            var prefs = Load();
            prefs[key] = value;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(prefs));
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, unlike Unity, which reports the current window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// Empty body: the cursor image never changes, unlike Unity.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
