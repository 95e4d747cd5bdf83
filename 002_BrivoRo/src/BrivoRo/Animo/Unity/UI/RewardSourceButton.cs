/*
 * Lets the user pick the reward's source category from AnimoUI.AvailableRewardSources, showing
 * each category's name and icon from PrefabLibrary. Picking an option sets Category on the reward
 * function passed to UpdateReward. The button warns when the chosen category does not apply to the
 * current level's grid.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class RewardSourceButton : RewardButton
    {
        private List<RewardCategory> Sources => AnimoUI.AvailableRewardSources;
        
        protected override Sprite GetCurrentSprite() =>
            GetSourceInfo(Element.PreviewReward.Category).Item2;

        public override int GetSelectorCount() => Sources.Count;
        public override (string, Sprite) GetSelectorInfo(int optionIndex) => GetSourceInfo(Sources[optionIndex]);

        private static (string Name, Sprite Icon) GetSourceInfo(RewardCategory source)
        {
            var info = PrefabLibrary.Instance.GetRewardCategoryInfo(source);
            // A category with no info gives (null, null).
            return info ?? (null, null);
        }

        public override string ToolTip => "Source";

        protected override RewardFunction UpdateReward(RewardFunction currentReward, int optionIndex)
        {
            currentReward.Category = Sources[optionIndex];
            return currentReward;
        }
        
        /// <summary>
        /// Asks for one divider after the second option. SelectorPopUp hides a divider placed at 0
        /// or at the option count, so with two sources the divider is not shown.
        /// </summary>
        public override void GetDividerPositions(List<int> outPositions) => outPositions.Add(2);
        
        public override bool IsNeedy => IsSelectorOpen || Element.CurrentReward.Category == null;
        /// <summary>
        /// Warns only when a category is set and AppliesToGrid returns false. A null category or a
        /// null result gives no warning.
        /// </summary>
        public override bool IsWarning => Element.CurrentReward.Category?.AppliesToGrid(LevelManager.Level?.Grid) == false;
        /// <summary>
        /// The button is hidden when the amount is AvoidNone.
        /// </summary>
        public override bool IsAbsent => Element.CurrentReward.RewardAmount == RewardAmounts.AvoidNone;
        public override bool IsVanish => false;
    }
}
