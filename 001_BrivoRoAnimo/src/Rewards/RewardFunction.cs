using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Serialization;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// A rule a player sets for an Animo: when its Reward (of Category) applies, with its Target
    /// if the reward has one, the Animo gets Scale points. Saved as
    /// {"Category":"Crystal","Reward":"Collect","RewardAmount":"Plus10","Target":null}.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RewardFunction
    {
        private RewardCategory _category;
        private Reward _reward;

        /// <summary>
        /// Choosing another category drops a reward that is not of it.
        /// </summary>
        public RewardCategory Category
        {
            get => _category;
            set
            {
                _category = value;
                if (_reward != null && _reward.CategoryId != value?.CategoryId) Reward = null;
            }
        }

        /// <summary>
        /// Choosing a reward also chooses its category, and drops a target it cannot have.
        /// </summary>
        public Reward Reward
        {
            get => _reward;
            set
            {
                _reward = value;
                if (value != null && _category?.CategoryId != value.CategoryId)
                    _category = RewardRegistry.Instance.GetCategory(value);
                if (Target is { } target && !(value is TargetedReward targeted && targeted.CanTarget(target)))
                    Target = null;
            }
        }

        [JsonProperty(Order = 2), JsonConverter(typeof(EnumNameConverter))]
        public RewardAmounts RewardAmount { get; set; }

        [JsonProperty(Order = 3)]
        public RewardTarget? Target { get; set; }

        /// <summary>
        /// The points one application gives: the amount's signed value.
        /// </summary>
        public float Scale => (int)RewardAmount;

        /// <summary>
        /// An amount, a category, one of its rewards and, when the reward has one, a target it may
        /// have.
        /// </summary>
        public bool IsValid =>
            RewardAmount != RewardAmounts.Zero
            && _category != null
            && _reward != null
            && _reward.CategoryId == _category.CategoryId
            && (_reward is TargetedReward targeted
                ? Target is { } target && targeted.CanTarget(target)
                : !_reward.HasTarget);

        [JsonProperty("Category", Order = 0)]
        private string CategoryId
        {
            get => _category?.CategoryId;
            set => Category = value == null ? null : RewardRegistry.Instance.GetCategory(value);
        }

        [JsonProperty("Reward", Order = 1)]
        private string RewardId
        {
            get => _reward?.RewardId;
            set => _reward = value == null ? null : _category?.GetReward(value);
        }

        public override string ToString() => $"{RewardAmount} {_reward?.ToString() ?? _category?.ToString()} {Target}";
    }
}
