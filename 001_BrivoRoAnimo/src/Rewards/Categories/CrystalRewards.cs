using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Crystal;

namespace BrivoRo.Animo.Rewards.Categories
{
    /// <summary>
    /// Rewards about crystals: Collect counts each crystal the character collects.
    /// </summary>
    public class CrystalRewards : RewardCategory
    {
        public const string Id = "Crystal";

        public static readonly CollectCrystalReward Collect = new CollectCrystalReward(Id, "Collect");

        public CrystalRewards() : base(Id, TypeIds.Crystal, Collect) { }
    }
}
