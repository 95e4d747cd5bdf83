/*
 * Builds the main scene's UI hierarchy by reflection: Load creates the canvas inactive, registers
 * the components that fields should share, and hands AnimoUI to Fill. Fill walks each field from
 * SerializedFields, and Make adds each needed component to a new object from Child and fills it in
 * turn, so the tree grows depth first, up to MaxDepth nested game components. Count decides how
 * many elements a list or array gets. Load then wires what no field reaches and activates the
 * canvas last, after every reference is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrivoRo.Animo;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

namespace BrivoRo.Example
{
    /// <summary>
    /// The main scene's canvas (its file is not written): AnimoUI with its panels, bars and buttons and UIState,
    /// built inactive beside <see cref="MainScene"/>'s root. Every empty serialized reference is filled: a game's type, the
    /// Canvas or a button element's Button with that component of the object or one above it, else with the scene's own
    /// object where the scene holds one of that type, else with a child object of its own carrying that component (the
    /// game's UI components wired the same way, engine parts plain); "...Prefab" fields get inactive templates. Then the
    /// canvas is activated.
    /// </summary>
    internal static class MainCanvas
    {
        /// <summary>
        /// Nesting limit for game components made by Fill; at depth 6 a game-typed field stays
        /// empty, which bounds the recursion even where a type refers back to itself.
        /// </summary>
        private const int MaxDepth = 6;
        /// <summary>
        /// Game-typed fields whose names start with one of these, such as SelectedX or CurrentX,
        /// are left null for the game to set at run time.
        /// </summary>
        private static readonly string[] StatePrefixes = { "Selected", "Current", "Last", "Hovered", "Clicked", "Tracked", "Highlighted" };
        /// <summary>
        /// Types from this assembly count as engine parts: they are never filled, never taken from
        /// shared, and are looked up among ancestors only for Canvas and button element fields.
        /// </summary>
        private static readonly Assembly Engine = typeof(GameObject).Assembly;

        public static AnimoUI Load(GameObject root)
        {
            // Components of the scene under root, including inactive ones, keyed by type; a type
            // present more than once is dropped, so a shared lookup never picks between two
            // instances.
            var shared = root.GetComponentsInChildren<MonoBehaviour>(true).GroupBy(c => c.GetType())
                .Where(g => g.Count() == 1).ToDictionary(g => g.Key, g => (object)g.First());
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            // Unity runs Awake and OnEnable of components added to an inactive object only when it
            // is activated, so nothing starts before the wiring is done.
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>();
            shared[typeof(UIState)] = canvas.AddComponent<UIState>();
            var prefabs = Child(canvas, "Prefabs");
            // Parent of the templates for fields ending in Prefab; being inactive, it keeps them
            // and their components from running in the scene.
            prefabs.SetActive(false);
            var ui = canvas.AddComponent<AnimoUI>();
            shared[typeof(AnimoUI)] = ui;
            // Depth 0 here, so AnimoUI's own game components are made at depth 1.
            Fill(ui, canvas, prefabs, shared, 0);
            // Each wiggle button's part and the speed button's choices, as the scene sets them.
            (ui.TrainingSettingsBar.BlockWiggleButton.WiggleType, ui.TrainingSettingsBar.ItemWiggleButton.WiggleType) = (WiggleTypes.Block, WiggleTypes.Objects);
            ui.TrainingSettingsBar.SpeedButton.Speeds.AddRange(new[] { 1f, 2f, 4f }.Select(m => new SpeedButton.Speed { Multiplier = m }));
            // The parts that no serialized field holds: the quest bubbles, the guide's portrait, the brain reset and vision buttons,
            // the settings controls, the demo pop-up's close button, the level editor's Remove, Rotate Right and Rotate Left buttons,
            // the info panel's topic pages (game data).
            Child(canvas, "QuestBubbles").AddComponent<QuestBubbleContainer>().QuestBubblePrefab = PrefabLibrary.Instance.QuestBubblePrefab;
            Make(typeof(ImogenPortrait), Child(canvas, "ImogenPortrait"), prefabs, shared, 1);
            // Parented under panels that Fill created for CharacterPanel, so this must come after
            // Fill.
            var reset = (ResetBrainButton)Make(typeof(ResetBrainButton), Child(ui.CharacterPanel.ProgressPanel.gameObject, "ResetBrainButton"), prefabs, shared, 1);
            // Child creates objects active, so the confirmation object is hidden here.
            reset.AreYouSureObject.SetActive(false);
            Make(typeof(VisionButton), Child(ui.CharacterPanel.NaturePanel.gameObject, "VisionButton"), prefabs, shared, 1);
            LoadingScene.Controls(ui.SettingsPanel);
            ui.DemoModePopup.SetActive(false); // shown on demand
            LoadingScene.Closes(ui.DemoModePopup, "CloseButton");
            // One button per editor action, named e.g. DeleteSelectionButton; Action is set after
            // Make has filled it.
            foreach (var action in new[] { LevelEditorActions.DeleteSelection, LevelEditorActions.RotateSelectionClockwise, LevelEditorActions.RotateSelectionCounterClockwise })
            {
                ((LevelEditorButton)Make(typeof(LevelEditorButton), Child(canvas, action + "Button"), prefabs, shared, 1)).Action = action;
            }
            // Copies the InfoPages resource under the topic view; if no such resource exists
            // Resources.Load gives null and Instantiate throws.
            var pages = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("InfoPages"), ui.InfoPanel.TopicView.transform);
            // Pages are gathered including inactive ones, in hierarchy order.
            ui.InfoPanel.InfoPages.AddRange(pages.GetComponentsInChildren<TopicPage>(true));
            canvas.SetActive(true);
            return ui;
        }

        /// <summary>
        /// Fills the empty serialized fields of target, a component on go or a serializable object
        /// nested in one; depth counts the game components made above it.
        /// </summary>
        private static void Fill(object target, GameObject go, GameObject prefabs, Dictionary<Type, object> shared, int depth)
        {
            foreach (var field in SerializedFields(target.GetType()))
            {
                var type = field.FieldType;
                var value = field.GetValue(target);
                // Object fields: set, [ReadOnly] or state-named ones are kept; otherwise an
                // ancestor's component, then a shared one, then a new child.
                if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                {
                    // The second test uses Unity's bool conversion, so a destroyed object counts
                    // as empty and is replaced.
                    if (value is UnityEngine.Object o && o || field.IsDefined(typeof(ReadOnlyAttribute))
                        || type.Assembly != Engine && StatePrefixes.Any(field.Name.StartsWith))
                    {
                        continue;
                    }
                    // Ancestors include go itself, so a component asking for a game type carried
                    // on its own object or above gets that one; engine types go this way only for
                    // Canvas and AnimoButtonElement's fields.
                    var ancestor = type.Assembly != Engine || type == typeof(Canvas) || field.DeclaringType == typeof(AnimoButtonElement) ? Ancestor(go, type) : null;
                    if (ancestor)
                    {
                        field.SetValue(target, ancestor);
                        continue;
                    }
                    // The first registered type assignable to the field wins, in dictionary order,
                    // so a base-typed field takes whichever match comes first.
                    var found = type.Assembly == Engine ? null : shared.FirstOrDefault(p => type.IsAssignableFrom(p.Key)).Value;
                    if (found != null)
                    {
                        field.SetValue(target, found);
                        continue;
                    }
                    // An abstract type is replaced by the first concrete subtype in its assembly;
                    // with none it stays abstract and the next check skips the field.
                    type = type.IsAbstract ? type.Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && type.IsAssignableFrom(t)) ?? type : type;
                    // Only GameObject and Component fields can be created, so assets stay null;
                    // game components stop at MaxDepth, while engine ones, never filled, are made
                    // at any depth.
                    if (type.IsAbstract || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                        || type.Assembly != Engine && depth >= MaxDepth)
                    {
                        continue;
                    }
                    // The child takes the field's name; a name ending in Prefab puts it under the
                    // inactive prefabs object instead of go.
                    var child = Child(field.Name.EndsWith("Prefab") ? prefabs : go, field.Name);
                    // A transform field gets the child's own RectTransform, as a GameObject has
                    // exactly one transform and none can be added.
                    field.SetValue(target, type == typeof(GameObject) ? child
                        : typeof(Transform).IsAssignableFrom(type) ? child.transform
                        : Make(type, child, prefabs, shared, depth + 1));
                }
                else if (value is IList list && list.Count == 0 && type.IsGenericType && Count(target, field) is var count and > 0)
                {
                    // Reached only for an empty generic list that Count sizes above 0, so lists
                    // already filled or filled at run time are left alone.
                    var element = type.GetGenericArguments()[0];
                    for (var i = 0; i < count; i++)
                    {
                        if (element == typeof(TimeEndConditionButton.TimeCondition))
                        {
                            // Time conditions are plain data: steps 100, 200 and 300 for i = 0, 1,
                            // 2.
                            list.Add(new TimeEndConditionButton.TimeCondition { StepCount = 100 * (i + 1) });
                            continue;
                        }
                        if (element.IsGenericType && element.GetGenericTypeDefinition() == typeof(TabTuple<>))
                        {
                            // A TabTuple pairs a new PanelTabButton with the i-th value of its
                            // enum; for an enum like InfoPanelTabs, Tab0 gets Quest and Tab1
                            // Topic, Count having sized the list to the enum's values.
                            var tuple = Activator.CreateInstance(element);
                            var tab = Child(go, "Tab" + i);
                            element.GetField("Tab").SetValue(tuple, Make(typeof(PanelTabButton), tab, prefabs, shared, depth + 1));
                            element.GetField("Value").SetValue(tuple, Enum.GetValues(element.GetGenericArguments()[0]).GetValue(i));
                            list.Add(tuple);
                            continue;
                        }
                        // Other elements are components on children named after the field and
                        // index, e.g. ItemBoxes0, ItemBoxes1.
                        var child = Child(go, field.Name + i);
                        var item = Make(element, child, prefabs, shared, depth + 1);
                        if (item is CosmeticSlotCarousel carousel)
                        {
                            // Slot ids skip None: Count gives four carousels, which get Hat, Cape,
                            // Glove and Shoe.
                            carousel.SlotId = (CosmeticSlotIds)(i + 1);
                        }
                        else if (item is ToolButton toolButton)
                        {
                            // Tools skip None too: four buttons get Select, Terrain, Item and
                            // Character, and only Item and Character open a bar.
                            toolButton.Tool = (LevelEditorTools)(i + 1);
                            toolButton.Bar = toolButton.Tool switch { LevelEditorTools.Character => Bars.Character, LevelEditorTools.Item => Bars.Item, _ => Bars.None };
                        }
                        list.Add(item);
                    }
                }
                else if (type.IsArray && value is null or Array { Length: 0 } && Count(target, field) is var length and > 0)
                {
                    // A null or empty array is replaced by one of Count's length, each element a
                    // component on its own child.
                    var array = Array.CreateInstance(type.GetElementType(), length);
                    for (var i = 0; i < length; i++)
                    {
                        array.SetValue(Make(type.GetElementType(), Child(go, field.Name + i), prefabs, shared, depth + 1), i);
                    }
                    field.SetValue(target, array);
                }
                else if (value != null && type.IsClass && type.Assembly == typeof(AnimoUI).Assembly && type.IsDefined(typeof(SerializableAttribute)))
                {
                    // A serializable class of the UI assembly is filled in place with the same go
                    // and depth, its fields belonging to the component that holds it; a null one
                    // is skipped.
                    Fill(value, go, prefabs, shared, depth);
                }
            }
        }

        /// <summary>How many elements the scene gives a list that it fills in the editor (none for lists filled at run time).</summary>
        private static int Count(object owner, FieldInfo field) => (owner, field.Name) switch
        {
            (ItemBar, "ItemBoxes") => ItemTool.ItemCount,
            (CharacterBar, "CharacterBoxes") => PrefabLibrary.Instance.Characters.Count,
            (CosmeticsPanel, "Carousels") => Enum.GetValues<CosmeticSlotIds>().Length - 1,
            (CosmeticSlotCarousel, "CosmeticBoxes") => Enum.GetValues<CosmeticSlotIds>().Skip(1).Max(s => PrefabLibrary.Instance.GetCosmeticSlot(s)?.Cosmetics.Count ?? 0),
            (QuestList, "QuestElements") => PrefabLibrary.Instance.QuestIslands.Max(i => i.QuestAssets.Length),
            (QuestElement, "CompletedCharacterIcons") => PrefabLibrary.Instance.Characters.Count,
            (NaturePanel or StatusPanel, "AffinityButtons") => DefaultAnimoSensorConfigs.GetDefaultSensorConfigs(0).Count(c => c.Kind == SensorKinds.Compass),
            (RewardList, "RewardElements") => 5,
            (ItemPanel, "ItemGridBoxes") => PrefabLibrary.Instance.Items.Count,
            (ItemPanel, "VariantButtons") => PrefabLibrary.Instance.Items.Max(i => i.Variants.Count),
            (ItemPanel or DiscoverItemNotification, "ActionBadges" or "Badges") => PrefabLibrary.Instance.Items.Max(i => i.Actions.Count),
            (TimeEndConditionButton, "TimeConditions") => 3,
            (ToolBar, "ToolButtons") => Enum.GetValues<LevelEditorTools>().Length - 1,
            (_, "Mappings") => Enum.GetValues(field.FieldType.GetGenericArguments()[0].GetGenericArguments()[0]).Length,
            _ => 0,
        };

        private static GameObject Child(GameObject parent, string name)
        {
            // A RectTransform from the start, so every created object lays out as UI.
            var child = new GameObject(name, typeof(RectTransform));
            // false keeps the local position, rotation and scale instead of recomputing them to
            // hold world ones.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// Searches go itself first, then each parent to the root; null when none carries the type.
        /// </summary>
        private static Component Ancestor(GameObject go, Type type)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent(type);
                if (c)
                {
                    return c;
                }
            }
            return null;
        }

        private static Component Make(Type type, GameObject go, GameObject prefabs, Dictionary<Type, object> shared, int depth)
        {
            // Only a Tooltip gets a CanvasGroup, added before it on the same object.
            if (type == typeof(Tooltip))
            {
                go.AddComponent<CanvasGroup>();
            }
            var component = go.AddComponent(type);
            // Engine components keep their defaults; only game components are filled, at the
            // caller's depth.
            if (type.Assembly != Engine)
            {
                Fill(component, go, prefabs, shared, depth);
            }
            return component;
        }

        /// <summary>
        /// Yields the instance fields that are not readonly and are public or marked
        /// SerializeField.
        /// </summary>
        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Walks from type up its bases, stopping at the first engine type such as
            // MonoBehaviour; DeclaredOnly lists each field once, at its declaring type, derived
            // ones first.
            for (var t = type; t != null && t.Assembly != Engine && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    {
                        yield return f;
                    }
                }
            }
        }
    }
}
