using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Tests.Training
{
    /// <summary>
    /// The main scene's objects that the cloud and character panel tests need, wired as the scene wires them. The
    /// level editor stays asleep and the AnimoUI root disabled (their Awake/Update open the island and lay out every panel).
    /// </summary>
    internal static class TrainingScene
    {
        public static void Set(object target, string field, object value) => Example.MainScene.Set(target, (field, value));

        /// <summary>A training cloud: its level, view, controller and CloudLevel on one object.</summary>
        public static CloudLevel MakeCloud(int index)
        {
            var go = new GameObject("Cloud_" + index);
            go.SetActive(false);
            var level = go.AddComponent<Level>();
            var view = go.AddComponent<GridView>();
            var controller = go.AddComponent<LevelController>();
            var cloud = go.AddComponent<CloudLevel>();
            (view.Level, controller.Level, cloud.Level, cloud.CloudIndex) = (level, level, level, index);
            (level.View, level.Controller, level.LevelObserver) = (view, controller, cloud);
            Set(view, "FloorObject", new GameObject("Floor").transform);
            Set(view, "BlockPrefab", new GameObject("Block").transform);
            go.SetActive(true);
            return cloud;
        }

        /// <summary>The UI root with the character <paramref name="selectedId"/> picked in the character bar and a selector pop-up.</summary>
        public static AnimoUI MakeUi(int selectedId)
        {
            var asleep = new GameObject("Scene");
            asleep.SetActive(false);
            var editor = asleep.AddComponent<LevelEditor>();
            editor.GridSelection = new GridSelection();
            editor.CurrentTool = editor.CharacterTool;
            editor.CharacterTool.CharacterIdToPlace = selectedId;
            var ui = new GameObject("AnimoUI").AddComponent<AnimoUI>();
            ui.enabled = false;
            ui.LevelEditor = editor;

            var popUp = Element<SelectorPopUp>(ui, false);
            var first = Element<SelectorPopupButton>(ui, false);
            first.transform.SetParent(popUp.transform, false);
            (first.PopUp, first.SelectionImage) = (popUp, first.gameObject.AddComponent<Image>());
            first.gameObject.SetActive(true);
            (popUp.FirstButton, popUp.GridLayout, popUp.MaxElements) = (first, popUp.gameObject.AddComponent<GridLayoutGroup>(), 20);
            (popUp.FirstDivider, popUp.Selector, popUp.SelectorAnchor) = (Rect("Divider"), Rect("Selector"), Rect("Anchor"));
            popUp.gameObject.SetActive(true);
            ui.SelectorPopUp = popUp;
            return ui;
        }

        /// <summary>A UI element of <paramref name="ui"/> (with its Button where it is one), awake if <paramref name="activate"/>.</summary>
        public static T Element<T>(AnimoUI ui, bool activate = true) where T : AnimoUIElement
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            var element = go.AddComponent<T>();
            element.AnimoUI = ui;
            if (element is AnimoButtonElement button)
            {
                button.Button = go.AddComponent<Button>();
            }
            go.SetActive(activate);
            return element;
        }

        private static RectTransform Rect(string name) => new GameObject(name).AddComponent<RectTransform>();
    }
}
