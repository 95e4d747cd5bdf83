/*
 * Exercises the agent session panel's reward editor and the training settings bar on training
 * cloud 0. The test places a crystal and the intro Animo on the cloud and selects the Animo. It
 * checks that the play button starts no session and shows a warning while the rules are missing or
 * incomplete. Two rules are then filled in through the selector pop-ups, and a hover preview is
 * shown to leave a rule unchanged. The agent's data file on disk is checked to name the chosen
 * reward before both rules are removed. The rest covers the bar's step limit and required items,
 * tooltip placement flags, and the bar hiding on return to the island.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    public class RewardEditorTests
    {
        private AnimoUI _ui;

        [Fact]
        public void RulesAreEditedIntoTheAgentAndInvalidOrMissingOnesBlockPlay()
        {
            GameFixture.StartGame();
            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            var manager = MainScene.Load();
            _ui = AnimoUI.Instance;
            GameFixture.RunFrames(2);
            manager.OpenCloud(0);
            manager.Anim_OnCloudEnter();
            GameFixture.RunFrames(1);
            var cloud = manager.TrainingCloud.CurrentCloud;
            var grid = cloud.Level.Grid;
            // Free cells are those where a crystal can be placed; the crystal takes the first and
            // the Animo the second, so the two never share a cell.
            var free = Sim.Cells(grid).Where(c => grid.CanPlace(TypeIds.Crystal, c)).ToList();
            cloud.Level.Controller.TryAddItemToGridAndLevel(new ItemVariantId(TypeIds.Crystal, 0), free[0].ToSurfaceTransform(grid));
            var id = PrefabLibrary.Instance.IntroCharacter.Id;
            var pip = cloud.Level.Controller.TryAddCharacterToGridAndLevel(id, free[1].ToSurfaceTransform(grid));
            // Selecting the Animo puts the session panel into Edit mode for its rewards.
            manager.Editor.GridSelection.Select(pip);
            GameFixture.RunFrames(2);

            var panel = _ui.AgentSessionPanel;
            var play = _ui.TrainingSettingsBar.PlayPauseButton;
            // The list is read once, so its later changes show that the panel edits this same list
            // in place.
            var rules = AnimoSystem.Database.Agents.Get(id).CurrentRewards;
            var name = CommonSaveData.GetCharacterName(id);
            Assert.Equal(RewardEditMode.Edit, panel.Mode);
            Assert.Equal(name + " doesn't have any Rewards!", play.WarningText);
            Assert.Equal(play.WarningText, play.ToolTip);
            // With no rewards, pressing play leaves cloud 0 without a session.
            play.Button.onClick.Invoke();
            Assert.Null(TrainingSessionManager.Instance.GetSessionOnCloud(0));

            var first = panel.RewardList.RewardElements[0];
            // Adding a rule creates an entry that is still incomplete, so the warning changes from
            // missing rewards to invalid rewards.
            first.AddButton.Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            Assert.NotNull(rules[0]);
            Assert.Equal(name + " has invalid rewards!", play.WarningText);
            // The pop-up stays open while an option is hovered, and a press beside it (on the panel, not the grid) closes it without a choice.
            first.AmountButton.Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            _ui.SelectorPopUp.Buttons[0].OnPointerEnter(null);
            GameFixture.RunFrames(2);
            Assert.True(_ui.SelectorPopUp.IsShowing);
            _ui.SelectorPopUp.Buttons[0].OnPointerExit(null);
            panel.OnPointerEnter(null);
            Ui.Press(Mouse.current.press);
            panel.OnPointerExit(null);
            GameFixture.RunFrames(2);
            Assert.False(_ui.SelectorPopUp.IsShowing);
            // Picks the first amount option with a positive amount; the index is searched so the
            // test does not rely on option order.
            Ui.Choose(first.AmountButton, PrefabLibrary.Instance.RewardUIOptions.AmountInfos.FindIndex(a => (int)a.Amount > 0));
            // The source pop-up's divider after the second option stands between the second and third buttons (laid out here).
            first.SourceButton.Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            var popUp = _ui.SelectorPopUp;
            // Spreads the buttons 100 units apart on x, putting button 1 at 100 and button 2 at
            // 200, so a divider between them must fall in that range.
            for (var i = 0; i < popUp.Buttons.Count; i++) popUp.Buttons[i].transform.position = new Vector3(100 * i, 0, 0);
            GameFixture.RunFrames(1);
            Assert.InRange(popUp.Dividers[0].position.x, 100f, 200f);
            // With only amount and source chosen, the rule stays invalid until an interaction is
            // picked.
            Ui.Choose(first.SourceButton, _ui.AvailableRewardSources.FindIndex(c => c is CrystalRewards));
            Assert.Equal(name + " has invalid rewards!", play.WarningText);
            Ui.Choose(first.InteractionButton, 0);
            Assert.Same(CrystalRewards.Collect, rules[0].Reward);
            // The positive amount chosen earlier shows as a positive Scale.
            Assert.True(rules[0].IsValid && rules[0].Scale > 0);
            Assert.Null(play.WarningText);
            // Hovering options previews them; closing without a choice leaves the rule as it was.
            var amount = rules[0].RewardAmount;
            first.AmountButton.OnSelectorHover(PrefabLibrary.Instance.RewardUIOptions.AmountInfos.FindIndex(a => a.Amount == RewardAmounts.Plus100));
            first.AmountButton.OnSelectorClose(null);
            first.SourceButton.OnSelectorHover(_ui.AvailableRewardSources.FindIndex(c => c is MovementRewards));
            Assert.IsType<MovementRewards>(first.PreviewReward.Category);
            first.SourceButton.OnSelectorClose(null);
            GameFixture.RunFrames(1);
            // Closing with null drops the preview, and the element's current reward is again the
            // stored rule object itself.
            Assert.Same(rules[0], first.CurrentReward);
            Assert.True(rules[0].IsValid && rules[0].RewardAmount == amount && rules[0].Reward == CrystalRewards.Collect);
            Assert.Null(play.WarningText);

            var second = panel.RewardList.RewardElements[1];
            second.AddButton.Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            // Amount option 0 ends up as a negative Scale, as the check after the target choice
            // shows.
            Ui.Choose(second.AmountButton, 0);
            Ui.Choose(second.SourceButton, _ui.AvailableRewardSources.FindIndex(c => c is MovementRewards));
            Ui.Choose(second.InteractionButton, 0);
            Assert.Same(MovementRewards.MoveTowards, rules[1].Reward);
            // A MoveTowards rule also needs a target before it counts as valid.
            Assert.Equal(name + " has invalid rewards!", play.WarningText);
            Ui.Choose(second.TargetButton, 0);
            Assert.True(rules[1].IsValid && rules[1].Target != null && rules[1].Scale < 0);
            Assert.Null(play.WarningText);
            GameFixture.RunFrames(1);
            // One frame after the edit, the agent's data file on disk already names the reward.
            Assert.Contains("MoveTowards", File.ReadAllText(AnimoSystem.Database.Paths.GetAgentDataFilePath(id)));

            first.RemoveButton.Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            // Removing the first rule leaves its slot null and does not shift the second rule
            // down.
            Assert.Null(rules[0]);
            Assert.Same(MovementRewards.MoveTowards, rules[1].Reward);
            second.RemoveButton.Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            Assert.Equal(name + " doesn't have any Rewards!", play.WarningText);

            var bar = _ui.TrainingSettingsBar;
            // Option 1 of the time condition sets the cloud's step limit to that option's step
            // count.
            Ui.Choose(bar.TimeConditionButton, 1);
            Assert.Equal(bar.TimeConditionButton.TimeConditions[1].StepCount, cloud.LevelData.EndConditions.StepLimit);
            // Option 0 means no required item and clears the list, as the check below shows, so
            // item options are offset by one; walls are left out of the option list.
            Ui.Choose(bar.RequiredItemsConditionButton, 1 + _ui.CurrentItemsInLevel.Where(t => t != TypeIds.Wall).ToList().IndexOf(TypeIds.Crystal));
            Assert.Equal(new[] { TypeIds.Crystal }, cloud.LevelData.EndConditions.RequiredObjects);
            // The Animo, on the grid, is offered too though no item asset describes it.
            Ui.Choose(bar.RequiredItemsConditionButton, 1 + _ui.CurrentItemsInLevel.Where(t => t != TypeIds.Wall).ToList().IndexOf(TypeIds.Character));
            Assert.Equal(new[] { TypeIds.Character }, cloud.LevelData.EndConditions.RequiredObjects);
            Ui.Choose(bar.RequiredItemsConditionButton, 0);
            Assert.Empty(cloud.LevelData.EndConditions.RequiredObjects);
            // No exception was logged during any of the editing above.
            Assert.Empty(GameFixture.Exceptions);

            // A tooltip goes left or down of where it would stand only as its element asks.
            var at = new List<Vector3>();
            // Each pass sets the two force flags, hovers to show the tooltip, records its anchor
            // and unhovers; the first pass is the unforced baseline.
            foreach (var (left, down) in new[] { (false, false), (true, false), (false, true) })
            {
                (play.ForceTooltipLeft, play.ForceTooltipDown) = (left, down);
                play.OnPointerEnter(null);
                GameFixture.RunFrames(1);
                at.Add(_ui.Tooltip.Anchor.position);
                play.OnPointerExit(null);
            }
            // Forcing left moves the anchor only on x, and forcing down moves it only on y.
            Assert.True(at[1].x < at[0].x && at[1].y == at[0].y);
            Assert.True(at[2].x == at[0].x && at[2].y < at[0].y);

            // Back on the island the bar hides (on a controller that has the flag; the art's is blank).
            bar.Anim_IsVisible = Animator.StringToHash("IsVisible");
            // The bar's animator gets a controller with an IsVisible bool, so GetBool can report
            // what the bar sets.
            bar.Animator.runtimeAnimatorController = new RuntimeAnimatorController { parameters = new[] { new AnimatorControllerParameter { name = "IsVisible", type = AnimatorControllerParameterType.Bool } } };
            GameFixture.RunFrames(1);
            Assert.True(bar.Animator.GetBool(bar.Anim_IsVisible));
            _ui.ReturnToIslandButton.Button.onClick.Invoke();
            // After the return button, the overworld-enter animator event is fired directly; the
            // bar then hides and clears its flag.
            manager.Anim_OnOverworldEnter();
            GameFixture.RunFrames(1);
            Assert.False(bar.IsShowing || bar.Animator.GetBool(bar.Anim_IsVisible));
        }
    }
}
