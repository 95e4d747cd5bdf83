/*
 * Drives the info panel through one game session and checks how its topic and island lists react
 * to save-data changes. One topic page is made to depend on a dialogue that has not been said. The
 * test opens the topic tab, marks that dialogue said, and checks that the page becomes selected
 * and visible while the other page stays hidden. It then switches to the quest tab, visits an
 * island, and returns to find the later page flagged for attention until it is clicked. Finally it
 * highlights an island from code. A few frames run after each change so the panel's per-frame
 * updates can pick it up.
 */
using System.Linq;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Job 15: the info panel of the main scene's canvas lists its topic pages (game data) and islands as they unlock.</summary>
    public class InfoPanelTests
    {
        [Fact]
        public void TopicPagesAndIslandsAreListedAsTheyUnlock()
        {
            GameFixture.StartGame();
            var library = AnimoSystem.Library;
            // Here the first page opens on a dialogue that is not yet said, and has no fallback story state.
            var unlock = ScriptableObject.CreateInstance<Dialogue>();
            unlock.name = "Topic_Rewards";
            // The resource is edited before MainScene.Load, so the loaded panel sees the first
            // page with this dialogue as its only unlock condition.
            Resources.Load<GameObject>("InfoPages").GetComponentsInChildren<TopicPage>(true)[0].UnlockDialogues = new[] { unlock };
            MainScene.Load(true);
            var ui = AnimoUI.Instance;
            var panel = ui.InfoPanel;
            var topics = panel.TopicList.Buttons.Cast<InfoPanelTopicButton>().ToList();
            // Splits the two buttons by whether their page has a fallback story state; Single
            // throws if the list holds anything other than exactly one of each.
            var (open, later) = (topics.Single(t => !t.TopicPage.FallbackUnlockStoryState), topics.Single(t => t.TopicPage.FallbackUnlockStoryState));
            ui.ShowPanel(Panels.Info);
            panel.Tabs.CurrentValue = InfoPanelTabs.Topic;
            GameFixture.RunFrames(2);
            // Before the dialogue is said, the page is neither unlocked, shown nor active, and
            // nothing is selected.
            Assert.False(open.TopicPage.IsUnlocked || open.IsShowing || open.TopicPage.gameObject.activeSelf);
            Assert.Null(panel.TopicList.SelectedButton);
            CommonSaveData.SetSaidDialogue(unlock.DialogueId, true);
            GameFixture.RunFrames(2);
            // Once the dialogue counts as said, the page unlocks within two frames and the list
            // selects it without any click.
            Assert.Same(open, panel.TopicList.SelectedButton);
            Assert.Equal("Rewards", open.TitleText.text);
            Assert.True(open.IsShowing && open.TopicPage.gameObject.activeSelf);
            Assert.False(later.IsShowing);
            // No page carries attention here, unlike the later page below, which unlocks while
            // another tab is shown.
            Assert.DoesNotContain(panel.InfoPages, p => p.HasAttention);

            panel.Tabs.CurrentValue = InfoPanelTabs.Quest;
            GameFixture.RunFrames(2);
            var islands = panel.IslandList.Buttons.Cast<InfoPanelIslandButton>().ToList();
            // The island list follows the library's quest islands in their order, keeping only
            // those marked ShowInInfoPanel.
            Assert.Equal(library.QuestIslands.Where(i => i.ShowInInfoPanel), islands.Select(b => b.Island));
            Assert.DoesNotContain(islands, b => b.Island == library.TutorialIsland);
            // Before any visit only these two islands show; sorting descending makes the check
            // independent of list order.
            Assert.Equal(new[] { "MainIsland", "GardenIsland" }, islands.Where(b => b.IsShowing).Select(b => b.Island.SaveId).OrderByDescending(s => s));
            CommonSaveData.SetVisitedIsland("GardenIsland"); // reaches the later page's story state too
            GameFixture.RunFrames(1);
            Assert.All(islands, b => Assert.True(b.IsShowing));

            panel.Tabs.CurrentValue = InfoPanelTabs.Topic;
            GameFixture.RunFrames(2);
            Assert.True(later.IsShowing);
            // The later page unlocked while the quest tab was open, so it keeps attention until
            // its button is clicked.
            Assert.True(later.TopicPage.HasAttention);
            later.Button.onClick.Invoke();
            GameFixture.RunFrames(2);
            Assert.False(open.TopicPage.gameObject.activeSelf);
            Assert.DoesNotContain(panel.InfoPages, p => p.HasAttention);

            var cave = islands.Single(b => b.Island.SaveId == "CaveIsland");
            // HighlightIsland switches to the quest tab and selects the button at once, but the
            // quest list page only follows a frame later.
            panel.HighlightIsland(cave.Island);
            Assert.Equal(InfoPanelTabs.Quest, panel.Tab);
            Assert.Same(cave, panel.IslandList.SelectedButton);
            GameFixture.RunFrames(1);
            Assert.Same(cave.Island, panel.QuestListPage.Island);
        }
    }
}
