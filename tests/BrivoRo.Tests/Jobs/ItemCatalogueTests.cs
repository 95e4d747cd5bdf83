/*
 * Follows an item from discovery to use in the main scene's editor, with the tutorial marked
 * complete. Unlocking a grid object through LevelEditor.UnlockItem records it in save data. That
 * raises the discovery notification and fills the item bar, and dismissing the notification clears
 * the last unlocked item. Items unlocked straight in save data also reach the bar. Clicking a bar
 * box opens the item panel, whose grid and variant buttons show only unlocked items and whose
 * choices set the item tool's list. Switching to the character tool swaps the item bar for the
 * character bar.
 */
using System.Linq;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    public class ItemCatalogueTests
    {
        [Fact]
        public void ClickedItemsAreDiscoveredUnlockedAndShownInTheCatalogueAndOnTheBar()
        {
            GameFixture.StartGame();
            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            var manager = MainScene.Load();
            var ui = AnimoUI.Instance;
            GameFixture.RunFrames(2);
            var editor = manager.Editor;
            var grid = manager.Level.Grid;
            var bat = new ItemVariantId(TypeIds.Bat, 0);
            Assert.False(CommonSaveData.IsItemUnlocked(bat));
            // Picking the item tool shows the item bar, and every box is empty because nothing is
            // unlocked yet.
            ui.ToolBar.ToolButtons.Single(b => b.Tool == LevelEditorTools.Item).Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            Assert.True(ui.ItemBar.IsShowing);
            Assert.All(ui.ItemBar.ItemBoxes, b => Assert.Null(b.ItemVariantId));

            // Clicking an object with the select tool discovers it (SelectTool calls LevelEditor.UnlockItem).
            var controller = manager.Level.Controller;
            // The object at (9, 7) gives no new unlock, so LastUnlockedItem stays null; the object
            // at (5, 2) is the bat.
            LevelEditor.UnlockItem(controller.GetObjectBehaviour(grid.GetObjectAt((9, 7))));
            Assert.Null(CommonSaveData.LastUnlockedItem);
            LevelEditor.UnlockItem(controller.GetObjectBehaviour(grid.GetObjectAt((5, 2))));
            Assert.True(CommonSaveData.IsItemUnlocked(bat));
            // After the unlock, the same object has no unlock id left.
            Assert.Null(LevelEditor.GetUnlockId(controller.GetObjectBehaviour(grid.GetObjectAt((5, 2)))));
            GameFixture.RunFrames(1);
            var note = ui.DiscoverItemNotification;
            Assert.True(note.IsShowing);
            Assert.Equal("Bat", note.ItemName.text);
            Assert.Equal(bat, ui.ItemBar.ItemBoxes[0].ItemVariantId);
            // Clicking the notification's blocker hides it and clears LastUnlockedItem.
            note.Blocker.onClick.Invoke();
            GameFixture.RunFrames(1);
            Assert.False(note.IsShowing);
            Assert.Null(CommonSaveData.LastUnlockedItem);

            // After both ball variants are unlocked, the box after the bat holds the ball's first
            // variant.
            CommonSaveData.SetItemUnlocked(new ItemVariantId(TypeIds.Ball, 0), true, false);
            CommonSaveData.SetItemUnlocked(new ItemVariantId(TypeIds.Ball, 1), true, false);
            GameFixture.RunFrames(1);
            Assert.Equal(new ItemVariantId(TypeIds.Ball, 0), ui.ItemBar.ItemBoxes[1].ItemVariantId);
            // Key text is the item, then '$' and the variant; a plain item name is its first variant.
            Assert.Equal(new ItemVariantId(TypeIds.Ball, 1), ItemVariantId.FromString("Ball$1"));
            Assert.Equal(new ItemVariantId(TypeIds.Ball, 0), ItemVariantId.FromString("Ball"));

            Assert.Equal(LevelEditorTools.Item, editor.CurrentToolType);
            ui.ItemBar.ItemBoxes[0].Button.onClick.Invoke();
            GameFixture.RunFrames(2);
            Assert.Equal(Panels.Item, ui.CurrentPanel);
            var panel = ui.ItemPanel;
            Assert.Equal(bat, panel.ItemVariantId);
            Assert.Equal("Bat", panel.TitleText.text);
            // Collects the item type of every shown grid box; the axe was never unlocked and must
            // be absent.
            var shown = panel.ItemGridBoxes.Where(b => b.IsShowing).Select(b => b.ItemVariantId.Value.Item).ToList();
            Assert.Contains(TypeIds.Bat, shown);
            Assert.Contains(TypeIds.Ball, shown);
            Assert.DoesNotContain(TypeIds.Axe, shown);

            panel.ItemGridBoxes.First(b => b.IsShowing && b.ItemVariantId.Value.Item == TypeIds.Ball).Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            Assert.Equal("Ball", panel.TitleText.text);
            // Choosing the ball in the panel also puts its first variant at the head of the item
            // tool's list.
            Assert.Equal(new ItemVariantId(TypeIds.Ball, 0), editor.ItemTool.ItemList[0]);
            // The beach ball is not usable in the demo, so only the plain ball is offered.
            Assert.Single(panel.VariantButtons, b => b.IsShowing);
            // Clicking the one shown variant button keeps the panel on variant 0.
            panel.VariantButtons[0].Button.onClick.Invoke();
            Assert.Equal(new ItemVariantId(TypeIds.Ball, 0), panel.ItemVariantId);

            // With the panel closed, choosing the character tool replaces the item bar with the
            // character bar.
            ui.ShowPanel(Panels.None);
            ui.ToolBar.ToolButtons.Single(b => b.Tool == LevelEditorTools.Character).Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            Assert.True(ui.CharacterBar.IsShowing);
            Assert.False(ui.ItemBar.IsShowing);
        }
    }
}
