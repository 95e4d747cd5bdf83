using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// A reward whose rule names a target; Targets are the kinds of targets the editor offers,
    /// narrowed by the filters.
    /// </summary>
    public abstract class TargetedReward : Reward
    {
        protected TargetedReward(string categoryId, string rewardId, params RewardTargetTypes[] targets) : base(categoryId, rewardId)
        {
            Targets = targets;
        }

        public override bool HasTarget => true;

        public IReadOnlyList<RewardTargetTypes> Targets { get; }

        public virtual bool CanUserTargetSelf => false;

        public virtual bool TargetObjectTypeFilter(ObjectInfo info) => true;
        public virtual bool TargetGroundMaterialFilter(GroundMaterials material) => true;
        public virtual bool TargetHeightsFilter(int height) => true;

        /// <summary>
        /// Whether a rule of this reward may have the target: its kind is offered and passes the
        /// filters.
        /// </summary>
        public bool CanTarget(RewardTarget target) => target.Type switch
        {
            RewardTargetTypes.Item => Targets.Contains(RewardTargetTypes.Object)
                && ObjectRegistry.Infos.FirstOrDefault(it => it.TypeId == target.ObjectTypeTarget) is { } info
                && TargetObjectTypeFilter(info),
            RewardTargetTypes.Autonimo => Targets.Contains(RewardTargetTypes.Character),
            RewardTargetTypes.Ground => Targets.Contains(RewardTargetTypes.Ground) && TargetGroundMaterialFilter((GroundMaterials)target.Id),
            RewardTargetTypes.Height => Targets.Contains(RewardTargetTypes.Height) && TargetHeightsFilter(target.Id),
            RewardTargetTypes.Object or RewardTargetTypes.Character => false,
            var type => Targets.Contains(type),
        };
    }
}
