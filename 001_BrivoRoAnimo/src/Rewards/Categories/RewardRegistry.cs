/*
 * Builds the single registry of reward categories once, when Instance is first used, and answers
 * lookups by category id and reward id. Add rejects a repeated category id, and also a reward
 * whose CategoryId differs from its category's, so every lookup by id stays unambiguous.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.BlockMaker;
using BrivoRo.Animo.Objects.Dog;

namespace BrivoRo.Animo.Rewards.Categories
{
    /// <summary>
    /// Every reward category and, through them, every reward; a rule names its reward by category
    /// and reward id.
    /// </summary>
    public class RewardRegistry
    {
        public static RewardRegistry Instance { get; } = new RewardRegistry();

        private readonly List<RewardCategory> _categories = new List<RewardCategory>();

        private RewardRegistry()
        {
            // Categories keeps this insertion order.
            Add(new CrystalRewards());
            Add(new MovementRewards());
            Add(new StateRewards());
            Add(new RewardCategory("Dog", TypeIds.Dog, new PetDogReward("Dog", "Pet")));
            Add(new RewardCategory("BlockMaker", TypeIds.BlockMaker, new MakeBlockReward("BlockMaker", "MakeBlock")));
        }

        public IReadOnlyList<RewardCategory> Categories => _categories;

        private void Add(RewardCategory category)
        {
            // A throw here happens inside the static initializer, so the first use of Instance
            // fails with a TypeInitializationException.
            if (GetCategory(category.CategoryId) != null)
                throw new InvalidOperationException($"Two reward categories claim {category.CategoryId}");
            foreach (var reward in category.Rewards)
                if (reward.CategoryId != category.CategoryId)
                    throw new InvalidOperationException($"{reward} is registered under {category.CategoryId}");
            _categories.Add(category);
        }

        public RewardCategory GetCategory(string categoryId)
        {
            // The search is linear and case-sensitive, and an unknown id gives null.
            foreach (var category in _categories)
                if (category.CategoryId == categoryId)
                    return category;
            return null;
        }

        public RewardCategory GetCategory(Reward reward) => reward == null ? null : GetCategory(reward.CategoryId);

        /// <summary>
        /// An unknown category yields null through ?. instead of throwing.
        /// </summary>
        public Reward GetReward(string categoryId, string rewardId) => GetCategory(categoryId)?.GetReward(rewardId);
    }
}
