using Cinemachine;
using UnityEngine;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>
    /// The main scene's objects as the scene holds them (its file is not written): the level manager with
    /// its camera, the island (Overworld, Level, LevelController, GridView), the training clouds, the world
    /// map, the dialogue manager and the level editor, whose Awake starts the scene (LevelManager.Initialize).
    /// Built inactive and wired, then activated; the game must have started (GameFixture.StartGame).
    /// </summary>
    internal static class MainScene
    {
        /// <param name="afterTutorial">Marks the tutorial done first, so the scene opens on the main island.</param>
        public static LevelManager Load(bool afterTutorial = false)
        {
            if (afterTutorial)
            {
                CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            }
            var root = new GameObject("Main");
            root.SetActive(false);
            Child(root, "EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            var manager = Add<LevelManager>(Child(root, "LevelManager"));
            var animator = manager.gameObject.AddComponent<Animator>();

            var camera = Child(root, "Camera");
            camera.AddComponent<Camera>();
            var brain = camera.AddComponent<CinemachineBrain>();
            var follow = Add<CameraTarget>(Child(camera, "FollowTarget"));
            var cameraController = Add<CameraController>(camera, ("Brain", brain), ("Center", follow.transform), ("FixedFollowTarget", follow),
                ("StandardMode", CameraMode(camera, "Island")), ("TrainingMode", CameraMode(camera, "Cloud")));
            follow.CameraController = cameraController;

            var overworldGo = Child(root, "Overworld");
            var overworld = Add<Overworld>(overworldGo);
            overworld.Level = MakeLevel(overworldGo, overworld);

            var cloudsGo = Child(root, "TrainingCloud");
            var clouds = Add<TrainingCloud>(cloudsGo, ("TrainingEnvironmentController", Child(cloudsGo, "Environment")),
                ("CameraPivotTarget", Child(cloudsGo, "Pivot").transform));
            for (var i = 0; i < PrefabLibrary.Instance.CloudCount; i++)
            {
                var cloudGo = Child(cloudsGo, "Cloud" + i);
                var cloud = Add<CloudLevel>(cloudGo, ("CloudIndex", i), ("CameraTarget", Child(cloudGo, "CameraTarget").transform));
                cloud.Animator = cloudGo.AddComponent<Animator>();
                cloud.Level = MakeLevel(cloudGo, cloud);
                clouds.CloudLevels.Add(cloud);
            }

            var mapGo = Child(root, "WorldMap");
            var map = Add<WorldMap>(mapGo, ("CameraPivotTarget", Child(mapGo, "Pivot").transform), ("RaycastCamera", camera.GetComponent<Camera>()));
            map.MapAnimator = mapGo.AddComponent<Animator>();
            map.HintBubbleAnimator = Child(mapGo, "HintBubble").AddComponent<Animator>();

            var dialogueGo = Child(root, "DialogueManager");
            var dialogue = Add<DialogueManager>(dialogueGo);
            dialogue.TalkingEvent = dialogueGo.AddComponent<FMODUnity.StudioEventEmitter>();
            Add<UIState>(Child(root, "UIState"));

            var editorGo = Child(root, "LevelEditor");
            var editor = editorGo.AddComponent<LevelEditor>();
            var dragger = Add<BrivoRo.Animo.Unity.GridEditor.GridObjectDragger>(Child(editorGo, "Dragger"), ("LevelEditor", editor),
                ("DragTarget", Child(editorGo, "DragTarget").transform), ("DragAnchor", Child(editorGo, "DragAnchor").transform));
            var husk = Add<BrivoRo.Animo.HuskUnlockMode>(Child(editorGo, "HuskUnlockMode"));
            husk.Animator = husk.gameObject.AddComponent<Animator>();
            Wire(editor.GridSelection, ("SelectionIndicator", Child(editorGo, "SelectionIndicator").transform));
            Wire(editor, ("LevelManager", manager), ("CameraController", cameraController), ("Dragger", dragger), ("HuskUnlockMode", husk),
                ("TileHighlight", Child(editorGo, "TileHighlight").transform), ("CameraRotationRoot", camera.transform),
                ("DiscoverEffectParent", Child(editorGo, "Effects").transform));
            cameraController.LevelEditor = editor;

            Wire(manager, ("CameraController", cameraController), ("Animator", animator), ("Editor", editor), ("TrainingCloud", clouds),
                ("WorldMap", map), ("DialogueManager", dialogue), ("Overworld", overworld));
            root.SetActive(true);
            return manager;
        }

        private static CameraController.CameraMode CameraMode(GameObject camera, string name)
        {
            var rig = Child(camera, name + "Rig");
            return new CameraController.CameraMode { Camera = Add<CinemachineVirtualCamera>(Child(rig, "Camera")), Cart = Add<CinemachineDollyCart>(Child(rig, "Cart")) };
        }

        private static Level MakeLevel(GameObject parent, LevelObserver observer)
        {
            var go = Child(parent, "Level");
            var level = Add<Level>(go, ("LevelObserver", observer));
            level.Controller = Add<LevelController>(go, ("Level", level), ("ItemParent", Child(go, "Items").transform),
                ("CharacterParent", Child(go, "Characters").transform));
            var view = Child(go, "View");
            level.View = Add<GridView>(view, ("Level", level), ("BlockPrefab", Child(view, "Block").transform), ("FloorObject", Child(view, "Floor").transform));
            return level;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static T Add<T>(GameObject go, params (string Field, object Value)[] wiring) where T : Component
        {
            var component = go.AddComponent<T>();
            Wire(component, wiring);
            return component;
        }

        private static void Wire(object target, params (string Field, object Value)[] wiring)
        {
            foreach (var (field, value) in wiring)
            {
                Ui.Set(target, field, value);
            }
        }
    }
}
