using System.Linq;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Job 15: the info panel of the main scene's canvas lists its topic pages and islands as they unlock.</summary>
    public class InfoPanelTests
    {
        [Fact]
        public void TopicPagesAndIslandsAreListedAsTheyUnlock()
        {
            GameFixture.StartGame();
            var library = AnimoSystem.Library;
            var manager = MainScene.Load(true);
            var ui = AnimoUI.Instance;
            var panel = ui.InfoPanel;
            var topic = (InfoPanelTopicButton)panel.TopicList.Buttons.Single();
            var unlock = ScriptableObject.CreateInstance<Dialogue>();
            unlock.name = "Topic_Unlock";
            unlock.Phrases.Add(new DialoguePhrase { Text = "Read about clouds." });
            topic.TopicPage.UnlockDialogues = new[] { unlock };
            topic.TopicPage.FallbackUnlockStoryState = library.StoryStates[^1];
            ui.ShowPanel(Panels.Info);
            GameFixture.RunFrames(2);

            var islands = panel.IslandList.Buttons.Cast<InfoPanelIslandButton>().ToList();
            Assert.Equal(library.QuestIslands.Where(i => i.ShowInInfoPanel), islands.Select(b => b.Island));
            Assert.DoesNotContain(islands, b => b.Island == library.TutorialIsland);
            Assert.Equal(new[] { "MainIsland", "GardenIsland" }, islands.Where(b => b.IsShowing).Select(b => b.Island.SaveId).OrderByDescending(s => s));
            CommonSaveData.SetVisitedIsland("GardenIsland");
            GameFixture.RunFrames(1);
            Assert.All(islands, b => Assert.True(b.IsShowing));

            panel.Tabs.CurrentValue = InfoPanelTabs.Topic;
            GameFixture.RunFrames(2);
            Assert.False(topic.IsShowing);
            manager.DialogueManager.TriggerDialogue(unlock);
            GameFixture.RunFrames(2);
            Assert.True(topic.IsShowing);
            Assert.True(topic.TopicPage.gameObject.activeSelf);
            Assert.True(CommonSaveData.HasInfoPanelBeenSeen(topic.TopicPage.name));
            Assert.False(topic.TopicPage.HasAttention);

            var cave = islands.Single(b => b.Island.SaveId == "CaveIsland");
            panel.HighlightIsland(cave.Island);
            Assert.Equal(InfoPanelTabs.Quest, panel.Tab);
            Assert.Same(cave, panel.IslandList.SelectedButton);
            GameFixture.RunFrames(1);
            Assert.Same(cave.Island, panel.QuestListPage.Island);
        }
    }
}
