using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Rewards.Categories
{
    /// <summary>
    /// A source of rewards in the editor. AssociatedObject is the kind they concern (I_Basic for a
    /// character's own interactions), null for an intrinsic category that concerns no object.
    /// </summary>
    public class RewardCategory
    {
        public RewardCategory(string categoryId, TypeIds? associatedObject, params Reward[] rewards)
        {
            CategoryId = categoryId;
            AssociatedObject = associatedObject;
            Rewards = rewards;
        }

        public string CategoryId { get; }
        public TypeIds? AssociatedObject { get; }
        public IReadOnlyList<Reward> Rewards { get; }

        public Reward GetReward(string rewardId)
        {
            foreach (var reward in Rewards)
                if (reward.RewardId == rewardId)
                    return reward;
            return null;
        }

        /// <summary>
        /// Whether the category can matter on the grid: an intrinsic one always, one of an object
        /// kind when some object of the grid is, creates or turns into that kind. False without a
        /// grid.
        /// </summary>
        public virtual bool AppliesToGrid(VoxelGrid grid)
        {
            if (grid == null) return false;
            if (AssociatedObject is not { } associated) return true;

            using var _ = PooledSet<TypeIds>.Acquire(out var accessible);
            foreach (var gridObject in grid.Objects)
            {
                if (gridObject.TypeId == associated) return true;
                gridObject.Info.GetAccessSet(accessible);
            }
            return accessible.Contains(associated);
        }

        public override string ToString() => CategoryId;
    }
}
