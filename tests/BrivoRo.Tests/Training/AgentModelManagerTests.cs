/*
 * Checks the agent model manager against a temporary database. No model is returned until a policy
 * file has been written for an agent and the agent has a nonzero selected checkpoint timestamp.
 * The loaded policy then picks the highest-scoring action that is not masked, and setting the
 * timestamp back to zero makes the manager return no model again.
 */
using System;
using System.IO;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.MicroMLAgents.Actuators;
using BrivoRo.MicroMLAgents.Inference;
using BrivoRo.MicroMLAgents.Sensors;
using Training;
using Xunit;

namespace BrivoRo.Tests.Training
{
    public class AgentModelManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own temporary
        /// directory, which Dispose deletes along with its contents.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("brivoro-models").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>Writes zeros for every sensor, so the policy's logits are its bias.</summary>
        private class BlankAgent : IAgent
        {
            private readonly ObservationSpec[] _specs;
            public BlankAgent(ObservationSpec[] specs, bool[] masks) => (_specs, DiscreteActionMasks) = (specs, masks);
            public ActionBuffers ActionBuffer { get; set; }
            public bool[] DiscreteActionMasks { get; }
            /// <summary>
            /// Returns the spec size as the count written, without filling the writer.
            /// </summary>
            public int WriteObservation(ObservationWriter writer, int sensorIndex) => _specs[sensorIndex].Size;
        }

        [Fact]
        public void SelectedCheckpointModelIsLoadedAndLiveModeClearsIt()
        {
            var db = new AnimoDatabase(_dir);
            db.Initialize();
            // The stored agent gets the default sensor configs for id 3, and the policy's input
            // specs are built from these sensors.
            var agent = db.Agents.Update(new AgentData { Id = 3, SensorConfigs = DefaultAnimoSensorConfigs.GetDefaultSensorConfigs(3) });
            using var manager = new AgentModelManager(db);
            Assert.Null(manager.GetAgentModel(3));

            var specs = agent.ConstructSensors().Select(it => it.SensorSpec.ToObservationSpec()).ToArray();
            // The action branch has one entry for each value of the character's Actions enum.
            var actionCount = Enum.GetValues(typeof(CharacterObject.Actions)).Length;
            var bias = new float[actionCount];
            bias[2] = 2;
            bias[4] = 1;
            // All weights are zero, so with empty observations only the bias decides the outcome.
            PolicyModelWriter.Write(db.Paths.GetAgentModelFilePath(3), specs, ActionSpec.MakeDiscrete(actionCount),
                specs.Select(it => new float[it.Size * actionCount]).ToArray(), bias);
            // A nonzero timestamp is what makes GetAgentModel return a model here; the value
            // itself only needs to be nonzero.
            agent.SelectedCheckpointTimestamp = 1700000000;
            db.Agents.Update(agent);

            var masks = new bool[actionCount];
            masks[2] = true;
            var blank = new BlankAgent(specs, masks);
            manager.GetAgentModel(3).Decide(blank);
            // Trace: the logits are the bias, with 2 at action 2 and 1 at action 4. Action 2 is
            // masked, so action 4 wins.
            Assert.Equal(4, blank.ActionBuffer.DiscreteActions[0]);

            agent.SelectedCheckpointTimestamp = 0;
            db.Agents.Update(agent);
            // With the timestamp back at 0, the manager returns null again for the same agent.
            Assert.Null(manager.GetAgentModel(3));
        }
    }
}
