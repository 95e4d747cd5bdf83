/*
 * Lets the user pick the interaction of the element's reward from the rewards of its committed
 * category. The list is narrowed by UIState's InteractionFilter when one is set. Option indexes
 * count only the entries that pass the filter, so GetSelectorCount and GetInteraction apply the
 * same filter to stay in step. Option names come from RewardNames.GetEmptyInteraction, with
 * placeholders shown as "...".
 */
using System;
using System.Linq;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class RewardInteractionButton : RewardButton
    {
        public override string ToolTip => "Interaction";
        /// <summary>
        /// The list is read from CurrentReward and not PreviewReward, so it follows the committed
        /// category.
        /// </summary>
        private RewardCategory Category => Element.CurrentReward.Category;
        
        protected override Sprite GetCurrentSprite()
        {
            return GetInteractionInfo(Element.PreviewReward.Reward)?.Icon;
        }

        public override int GetSelectorCount()
        {
            if (UIState.Instance.InteractionFilter == null)
            {
                return Category.Rewards.Count;
            }

            return Category.Rewards.Count(interaction => UIState.Instance.InteractionFilter(interaction));
        }

        public override (string, Sprite) GetSelectorInfo(int optionIndex) => GetInteractionInfo(GetInteraction(optionIndex)) ?? default;

        private Reward GetInteraction(int optionIndex)
        {
            if (UIState.Instance.InteractionFilter == null)
            {
                return Category.Rewards[optionIndex];
            }

            // Counts only the entries that pass the filter. For example, if entries 1 and 3 pass,
            // optionIndex 1 returns entry 3. An index past the last passing entry returns null.
            var validIndex = 0;
            foreach (var interaction in Category.Rewards)
            {
                if (!UIState.Instance.InteractionFilter(interaction))
                {
                    continue;
                }

                if (validIndex == optionIndex)
                    return interaction;
                
                validIndex++;
            }

            return null;
        }
        
        private (string Name, Sprite Icon)? GetInteractionInfo(Reward reward)
        {
            // A null reward, or an interaction with no info, gives a null tuple, and
            // GetSelectorInfo turns that into (null, null).
            return reward == null ? default : RewardNames.GetEmptyInteraction(Element.CurrentReward.Category, reward);
        }

        protected override RewardFunction UpdateReward(RewardFunction currentReward, int optionIndex)
        {
            // Sets only Reward on the given function and leaves its category and target as they
            // were.
            currentReward.Reward = GetInteraction(optionIndex);
            return currentReward;
        }

        /// <summary>
        /// Needy while the selector is open or while no interaction is chosen.
        /// </summary>
        public override bool IsNeedy => IsSelectorOpen || Element.CurrentReward.Reward == null;
        public override bool IsWarning => false;
        public override bool IsAbsent => Element.CurrentReward.Category == null;
        /// <summary>
        /// Vanishes when the preview has no interaction but the committed rule has one.
        /// </summary>
        public override bool IsVanish => Element.PreviewReward.Reward == null && Element.CurrentReward.Reward != null;
    }
}
