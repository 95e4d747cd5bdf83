using System.Linq;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

namespace BrivoRo.Tests.Training
{
    /// <summary>A lone training cloud for the cloud tests, and the main scene's character panel for the panel tests.</summary>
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

        /// <summary>The main scene's canvas after the intro Animo's box is clicked twice, its panel open on <paramref name="tab"/>.</summary>
        public static AnimoUI OpenCharacterPanel(CharacterPanelTabs tab)
        {
            Jobs.MainScene.Load(afterTutorial: true);
            var ui = AnimoUI.Instance;
            GameFixture.RunFrames(2);
            ui.CharacterBar.CharacterBoxes[0].Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            ui.CharacterBar.CharacterBoxes[0].Button.onClick.Invoke();
            ui.CharacterPanel.Tabs.Mappings.Single(t => t.Value == tab).Tab.Button.onClick.Invoke();
            GameFixture.RunFrames(2);
            return ui;
        }
    }
}
