using BrivoRo.MicroMLAgents.Sensors;

namespace BrivoRo.MicroMLAgents.Actuators
{
    /// <summary>
    /// What a ModelRunner decides for: it writes its observations and receives the chosen actions.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// Set by ModelRunner.Decide.
        /// </summary>
        ActionBuffers ActionBuffer { get; set; }

        /// <summary>
        /// One slot per action of all branches in order; true forbids that action. Read after the observations
        /// are written.
        /// </summary>
        bool[] DiscreteActionMasks { get; }

        /// <summary>
        /// Writes the observation of sensor <paramref name="sensorIndex"/>; returns the number of values written.
        /// </summary>
        int WriteObservation(ObservationWriter writer, int sensorIndex);
    }
}
