// Stand-in for the Unity engine (UnityEngine.SceneManagement); not the real thing. Scenes are not written:
// loading one destroys what is not kept with DontDestroyOnLoad and makes that scene active, empty.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>The build's scenes, by index; the game's first scene is the loading screen.</summary>
        private static readonly string[] _buildScenes = { "Loading", "Main", "Credits" };
        private static Scene _active = Make(0);
        private static Scene? _pending;

        private static Scene Make(int index) => new Scene { name = _buildScenes[index], buildIndex = index };

        public static Scene GetActiveScene() => _active;

        /// <summary>Like the engine, the switch takes place at the end of the current frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => _pending = Make(sceneBuildIndex);
        public static void LoadScene(string sceneName)
        {
            var index = Array.IndexOf(_buildScenes, sceneName);
            if (index < 0)
            {
                throw new ArgumentException($"Scene '{sceneName}' is not in the build.");
            }
            LoadScene(index);
        }

        internal static void ApplyPending()
        {
            if (_pending is not { } next)
            {
                return;
            }
            _pending = null;
            foreach (var go in EngineHost.LiveGameObjects().Where(o => o.transform.parent == null && !o._dontDestroyOnLoad))
            {
                Object.DestroyImmediate(go);
            }
            _active = next;
        }

        internal static void Reset()
        {
            _active = Make(0);
            _pending = null;
        }
    }
}
