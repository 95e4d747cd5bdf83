/*
 * Builds the main scene's object graph in code and wires each component's serialized fields by
 * name, much as loading the scene asset would. Everything is created under an inactive root, so no
 * component wakes until the graph is complete. The Child, Add, Set and Field helpers do the
 * building: Child makes a named object, Add attaches a component, and Set uses reflection to
 * assign its fields. Objects that refer to each other are linked after both exist. After the root
 * wakes, the main canvas is built against it and the level manager is returned.
 */
using System;
using System.Linq;
using System.Reflection;
using Cinemachine;
using UnityEngine;

namespace BrivoRo.Example
{
    /// <summary>The main scene's objects (its file is not written), built and wired by name as a scene load does.</summary>
    public static class MainScene
    {
        /// <summary>How far beside the island the training clouds stand, beyond the reach of a pointer's ray cast over the island
        /// (GridRaycaster.MaxDistance), and the space between two clouds, which stand side by side.</summary>
        private const float CloudDistance = 2000, CloudGap = 4;

        /// <summary>How high above the world the world map stands, apart from the island and the clouds, and the space between its dioramas.</summary>
        private const float MapHeight = 1000, DioramaGap = 5;

        /// <summary>The main scene's objects, wired as the scene holds them; the level editor's Awake opens the island.</summary>
        public static LevelManager Load()
        {
            // Children made by Child keep their own active flag, but they stay inactive in the
            // hierarchy for as long as this root is.
            var root = new GameObject("Main");
            root.SetActive(false); // woken once wired, as a scene load does
            Child(root, "EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            var manager = Add<LevelManager>(Child(root, "LevelManager"));
            var follow = Add<CameraTarget>(Child(root, "FollowTarget"));
            // The upright rig the view turns, standing at the follow target and carrying the camera, so a turn swings the camera around the target
            // and a pan or a focus carries it along.
            var rig = Child(follow.gameObject, "CameraRig");
            var camera = Child(rig, "Camera");
            camera.AddComponent<Camera>();
            // Each call puts a virtual camera and a dolly cart under the camera object, named by
            // the prefix: "Island" gives IslandCamera and IslandCart.
            CameraController.CameraMode CameraMode(string name) => new CameraController.CameraMode
            {
                Camera = Add<CinemachineVirtualCamera>(Child(camera, name + "Camera")), Cart = Add<CinemachineDollyCart>(Child(camera, name + "Cart")),
            };
            // Set searches base classes too, so fields a base type declares can be wired here; a
            // misspelled name throws MissingFieldException.
            var cameraController = Add<CameraController>(camera, ("Brain", camera.AddComponent<CinemachineBrain>()), ("Center", follow.transform),
                ("FixedFollowTarget", follow), ("StandardMode", CameraMode("Island")), ("TrainingMode", CameraMode("Cloud")));
            // The follow target and the controller refer to each other, so this back link can only
            // be set once the controller exists.
            follow.CameraController = cameraController;

            var overworld = Add<Overworld>(Child(root, "Overworld"));
            overworld.Level = MakeLevel(overworld.gameObject, overworld);
            var clouds = Add<TrainingCloud>(Child(root, "TrainingCloud"));
            clouds.transform.localPosition = new Vector3(0, 0, CloudDistance);
            (clouds.TrainingEnvironmentController, clouds.CameraPivotTarget) = (Child(clouds.gameObject, "Environment"), Child(clouds.gameObject, "Pivot").transform);
            for (var i = 0; i < PrefabLibrary.Instance.CloudCount; i++)
            {
                var cloud = Add<CloudLevel>(Child(clouds.gameObject, "Cloud" + i), ("CloudIndex", i));
                // Clouds stand in a row along x. If CloudLevelSize.x were 10, clouds 0, 1 and 2
                // would stand at 0, 14 and 28.
                cloud.transform.localPosition = new Vector3(i * (PrefabLibrary.Instance.CloudLevelSize.x + CloudGap), 0, 0);
                (cloud.CameraTarget, cloud.Animator) = (Child(cloud.gameObject, "CameraTarget").transform, cloud.gameObject.AddComponent<Animator>());
                // The stored hash only finds a parameter because the controller set on the next
                // lines declares a bool with that same name.
                cloud.Anim_ShouldReset = Animator.StringToHash("ShouldReset");
                var reset = new AnimatorControllerParameter { name = "ShouldReset", type = AnimatorControllerParameterType.Bool };
                cloud.Animator.runtimeAnimatorController = new RuntimeAnimatorController { parameters = new[] { reset } };
                cloud.Level = MakeLevel(cloud.gameObject, cloud);
                clouds.CloudLevels.Add(cloud);
            }
            // The ray-cast mask is the same "WorldMap" layer that MapShape puts the hint bubble
            // and dioramas on, so the map's ray casts reach only them.
            var map = Add<WorldMap>(Child(root, "WorldMap"), ("RaycastCamera", camera.GetComponent<Camera>()), ("RaycastLayer", (LayerMask)LayerMask.GetMask("WorldMap")));
            map.transform.localPosition = new Vector3(0, MapHeight, 0);
            (map.CameraPivotTarget, map.MapAnimator) = (Child(map.gameObject, "Pivot").transform, map.gameObject.AddComponent<Animator>());
            map.HintBubbleAnimator = Child(map.gameObject, "HintBubble").AddComponent<Animator>();
            // The hint bubble's box stands DioramaGap above the map's origin, above the row of
            // dioramas.
            map.HintCollider = MapShape(map.HintBubbleAnimator.gameObject, new Vector3(0, DioramaGap, 0));
            // The tutorial island gets no diorama on the map.
            var islands = PrefabLibrary.Instance.QuestIslands.Where(i => i != PrefabLibrary.Instance.TutorialIsland).ToList();
            for (var i = 0; i < islands.Count; i++)
            {
                var diorama = Child(map.gameObject, islands[i].SaveId);
                // Dioramas are centred on the map. With 3 islands the offsets are -1, 0 and 1,
                // giving x of -5, 0 and 5; with 4 they are -1.5 to 1.5, giving -7.5, -2.5, 2.5 and
                // 7.5.
                MapShape(diorama, new Vector3((i - (islands.Count - 1) / 2f) * DioramaGap, 0, 0));
                Add<IslandDiorama>(diorama, ("Island", islands[i]), ("WorldMap", map), ("Animator", diorama.AddComponent<Animator>()));
            }
            var dialogue = Add<DialogueManager>(Child(root, "DialogueManager"));
            dialogue.TalkingEvent = dialogue.gameObject.AddComponent<FMODUnity.StudioEventEmitter>();
            // A dialogue with a single placeholder phrase, held for use when a dialogue is
            // missing, and not marked one-time-only.
            dialogue.MissingDialogue = ScriptableObject.CreateInstance<Dialogue>();
            (dialogue.MissingDialogue.name, dialogue.MissingDialogue.OneTimeOnly) = ("MissingDialogue", false);
            dialogue.MissingDialogue.Phrases.Add(new DialoguePhrase { Text = "Missing dialogue!" });

            var editorGo = Child(root, "LevelEditor");
            var editor = editorGo.AddComponent<LevelEditor>();
            var dragger = Add<BrivoRo.Animo.Unity.GridEditor.GridObjectDragger>(Child(editorGo, "Dragger"), ("LevelEditor", editor),
                ("DragTarget", Child(editorGo, "DragTarget").transform), ("DragAnchor", Child(editorGo, "DragAnchor").transform));
            var husk = Add<BrivoRo.Animo.HuskUnlockMode>(Child(editorGo, "HuskUnlockMode"));
            husk.Animator = husk.gameObject.AddComponent<Animator>();
            // The effect prefab sits under an inactive Prefabs object, so it stays asleep as a
            // template while copies are made from it.
            editor.DiscoverObjectEffectPrefab = Add<DiscoverObjectEffect>(Child(Child(editorGo, "Prefabs", false), "DiscoverObjectEffect"));
            editor.DiscoverObjectEffectPrefab.Animator = editor.DiscoverObjectEffectPrefab.gameObject.AddComponent<Animator>();
            // Set calls GetType on its target, so GridSelection and GridInteraction must already
            // hold objects when the editor component is added.
            Set(editor.GridSelection, ("SelectionIndicator", Child(editorGo, "SelectionIndicator").transform));
            Set(editor.GridInteraction, ("CameraTarget", follow));
            Set(editor, ("LevelManager", manager), ("CameraController", cameraController), ("Dragger", dragger), ("HuskUnlockMode", husk),
                ("TileHighlight", Child(editorGo, "TileHighlight").transform), ("CameraRotationRoot", rig.transform),
                ("DiscoverEffectParent", Child(editorGo, "Effects").transform));
            cameraController.LevelEditor = editor;
            Set(manager, ("CameraController", cameraController), ("Animator", manager.gameObject.AddComponent<Animator>()), ("Editor", editor),
                ("TrainingCloud", clouds), ("WorldMap", map), ("DialogueManager", dialogue), ("Overworld", overworld));
            // The copies are made while the root is still inactive, so they wake on the next line
            // together with everything else.
            PrefabLibrary.Instance.Cinematics.ForEach(c => UnityEngine.Object.Instantiate(c, root.transform)); // each plays in its story state
            root.SetActive(true);
            // The canvas is built only after the scene's objects have woken, and it is given the
            // root.
            MainCanvas.Load(root);
            return manager;
        }

        /// <summary>A box on the map's layer, apart from its neighbours, where the camera turned to the map sees it.</summary>
        private static Collider MapShape(GameObject go, Vector3 localPosition)
        {
            go.layer = LayerMask.NameToLayer("WorldMap");
            go.transform.localPosition = localPosition;
            var box = go.AddComponent<BoxCollider>();
            // Each box is 4 units wide while dioramas are 5 units apart, so neighbouring boxes
            // leave a 1-unit gap and never overlap.
            box.size = Vector3.one * (DioramaGap - 1);
            return box;
        }

        /// <summary>
        /// Builds a Level with its controller and grid view, both linked back to it, and reports to
        /// the given observer, either the overworld or a cloud.
        /// </summary>
        private static Level MakeLevel(GameObject parent, LevelObserver observer)
        {
            var go = Child(parent, "Level");
            var level = Add<Level>(go, ("LevelObserver", observer));
            level.Controller = Add<LevelController>(go, ("Level", level), ("ItemParent", Child(go, "Items").transform), ("CharacterParent", Child(go, "Characters").transform));
            var view = Child(go, "View");
            level.View = Add<GridView>(view, ("Level", level), ("BlockPrefab", Child(view, "Block").transform), ("FloorObject", Child(view, "Floor").transform));
            return level;
        }

        /// <summary>
        /// Because worldPositionStays is false, the child's local position, rotation and scale
        /// start out at identity relative to its parent.
        /// </summary>
        public static GameObject Child(GameObject parent, string name, bool active = true)
        {
            var go = new GameObject(name);
            go.SetActive(active);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static T Add<T>(GameObject go, params (string Field, object Value)[] wiring) where T : Component => Set(go.AddComponent<T>(), wiring);

        /// <summary>Sets serialized fields by name, as a scene load does.</summary>
        public static T Set<T>(T target, params (string Field, object Value)[] wiring)
        {
            // Fields are set in the order given, so if a name appears twice the later value wins.
            // The target is returned so calls can be chained.
            foreach (var (name, value) in wiring)
            {
                (Field(target.GetType(), name) ?? throw new MissingFieldException(target.GetType().Name, name)).SetValue(target, value);
            }
            return target;
        }

        /// <summary>
        /// Searches only the fields each type declares, then recurses into its base type, so a
        /// private field of a base class is found. When the search passes the root type, BaseType
        /// is null and the result is null. If a name is hidden, the most derived declaration is the
        /// one returned.
        /// </summary>
        public static FieldInfo Field(Type type, string name) => type == null ? null : type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) ?? Field(type.BaseType, name);
    }
}
