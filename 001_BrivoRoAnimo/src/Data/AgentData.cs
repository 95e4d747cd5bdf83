using System;
using System.Collections.Generic;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Rewards;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Data
{
    /// <summary>
    /// What is stored of an Animo as a learning agent: its senses, its reward rules and the
    /// checkpoint whose model it acts from (timestamp 0: none, it acts live). Stored by AnimoDatabase
    /// as Agents/&lt;Id&gt;/AgentData.json.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AgentData
    {
        [JsonProperty]
        public int Id { get; set; }

        [JsonProperty]
        public List<SensorConfig> SensorConfigs { get; set; } = new List<SensorConfig>();

        [JsonProperty]
        public List<RewardFunction> CurrentRewards { get; set; } = new List<RewardFunction>();

        [JsonProperty]
        public long SelectedCheckpointTimestamp { get; set; }

        public CheckpointId SelectedCheckpointId => new CheckpointId(Id, SelectedCheckpointTimestamp);

        /// <summary>
        /// Selects a new checkpoint of this agent (the checkpoint table keeps the checkpoint itself).
        /// </summary>
        public void AddAndSelectCheckpoint(CheckpointData checkpoint)
        {
            if (checkpoint.AgentId != Id)
                throw new ArgumentException($"Checkpoint of agent {checkpoint.AgentId} given to agent {Id}");
            SelectedCheckpointTimestamp = checkpoint.Timestamp;
        }

        /// <summary>
        /// One sensor per config, in the configs' order; compasses are numbered in the order they come.
        /// </summary>
        public Sensor[] ConstructSensors()
        {
            var sensors = new Sensor[SensorConfigs.Count];
            var compassId = 0;
            for (var i = 0; i < sensors.Length; i++)
            {
                var config = SensorConfigs[i];
                sensors[i] = config.ConstructSensor(compassId);
                if (config.Kind == SensorKinds.Compass) compassId++;
            }
            return sensors;
        }

        /// <summary>
        /// The config of the compass with this number, or null when the agent has fewer compasses.
        /// </summary>
        public SensorConfig GetCompassSensorConfig(int compassId)
        {
            foreach (var config in SensorConfigs)
            {
                if (config.Kind != SensorKinds.Compass) continue;
                if (compassId-- == 0) return config;
            }
            return null;
        }

        public override string ToString() => $"Agent {Id}";
    }
}
