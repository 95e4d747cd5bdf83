using System.Collections.Generic;

namespace BrivoRo.MicroMLAgents.Actuators
{
    /// <summary>
    /// A decision: the action chosen in each discrete branch.
    /// </summary>
    public readonly struct ActionBuffers
    {
        public ActionBuffers(int[] discreteActions) => DiscreteActions = discreteActions;

        public IReadOnlyList<int> DiscreteActions { get; }
    }
}
