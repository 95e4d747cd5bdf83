/*
 * Reward button that edits a reward's amount. Each frame it rebuilds the amount options from the
 * UI settings, keeping only those the current amount filter accepts. Selector indices refer to
 * that filtered list. The sprite follows the previewed reward, so hovering an option shows its
 * amount.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Rewards;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class RewardAmountButton : RewardButton
    {
        private readonly List<RewardUISettings.RewardAmountInfo> _amounts = new List<RewardUISettings.RewardAmountInfo>();

        protected override Sprite GetCurrentSprite() => RewardUISettings.GetAmountInfo(Element.PreviewReward.RewardAmount)?.Sprite;

        public override int GetSelectorCount() => _amounts.Count;
        public override (string, Sprite) GetSelectorInfo(int optionIndex) => _amounts[optionIndex].GetInfo();

        protected override void Update()
        {
            base.Update();

            _amounts.Clear();
            foreach (var info in RewardUISettings.AmountInfos)
            {
                var filter = UIState.Instance.AmountFilter;
                // A null filter keeps every amount.
                if (filter == null || filter(info.Amount)) _amounts.Add(info);
            }
        }

        public override string ToolTip => "Amount";

        protected override RewardFunction UpdateReward(RewardFunction currentReward, int optionIndex)
        {
            currentReward.RewardAmount = _amounts[optionIndex].Amount;
            return currentReward;
        }

        /// <summary>
        /// Needy while its selector is open or while the current amount is still zero.
        /// </summary>
        public override bool IsNeedy => IsSelectorOpen || Element.CurrentReward.RewardAmount == 0;
        public override bool IsWarning => false;
        public override bool IsAbsent => false;
        public override bool IsVanish => false;
    }
}
