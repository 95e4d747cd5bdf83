using System.Collections.Generic;
using System.Linq;

namespace BrivoRo.MicroMLAgents.Actuators
{
    /// <summary>
    /// The actions an agent takes: one discrete choice per branch, branch i choosing among BranchSizes[i] actions.
    /// </summary>
    public sealed class ActionSpec
    {
        private ActionSpec(int[] branchSizes)
        {
            BranchSizes = branchSizes;
            SumOfDiscreteBranchSizes = branchSizes.Sum();
        }

        public IReadOnlyList<int> BranchSizes { get; }
        public int NumDiscreteActions => BranchSizes.Count;
        public int SumOfDiscreteBranchSizes { get; }

        public static ActionSpec MakeDiscrete(params int[] branchSizes) => new((int[])branchSizes.Clone());
    }
}
