using System;
using System.Collections.Generic;
using BrivoRo.Animo.Rewards;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Data
{
    /// <summary>
    /// A checkpoint of an agent's training: the reward functions it trained with and the figures of the
    /// episodes since the previous checkpoint. Stored by AnimoDatabase as
    /// Agents/&lt;AgentId&gt;/CheckpointHistory/&lt;Timestamp&gt;.json.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CheckpointData
    {
        public enum MeanTypes
        {
            Positive,
            Negative,
        }

        public CheckpointData() { }

        public CheckpointData(int agentId, long timestamp, string trainingSessionId)
        {
            AgentId = agentId;
            Timestamp = timestamp;
            TrainingSessionId = trainingSessionId;
        }

        [JsonProperty]
        public int AgentId { get; set; }

        [JsonProperty]
        public long Timestamp { get; set; }

        [JsonProperty]
        public string TrainingSessionId { get; set; }

        [JsonProperty]
        public List<RewardFunction> RewardFunctions { get; set; } = new List<RewardFunction>();

        [JsonProperty]
        public EpisodeData[] Episodes { get; set; } = Array.Empty<EpisodeData>();

        public CheckpointId Id => new CheckpointId(AgentId, Timestamp);

        /// <summary>
        /// How often each reward function was given over all the episodes.
        /// </summary>
        public int[] OccurrencesByIndex
        {
            get
            {
                var occurrences = new int[IndexCount];
                foreach (var episode in Episodes ?? Array.Empty<EpisodeData>())
                    for (var i = 0; i < occurrences.Length; i++)
                        occurrences[i] += episode.GetOccurrences(i);
                return occurrences;
            }
        }

        public float MeanOccurrencesByIndex(int index) => Mean(episode => episode.GetOccurrences(index));

        public float MeanRewardByIndex(int index) => Mean(episode => episode.GetReward(index));

        /// <summary>
        /// The mean reward of an episode, all reward functions together.
        /// </summary>
        public float MeanReward
        {
            get
            {
                var sum = 0f;
                for (var i = 0; i < IndexCount; i++) sum += MeanRewardByIndex(i);
                return sum;
            }
        }

        /// <summary>
        /// The sum of the reward functions' mean rewards that are above (Positive) or below (Negative)
        /// zero.
        /// </summary>
        public float GetMeanReward(MeanTypes meanType)
        {
            var sum = 0f;
            for (var i = 0; i < IndexCount; i++)
            {
                var mean = MeanRewardByIndex(i);
                if (meanType == MeanTypes.Positive ? mean > 0 : mean < 0) sum += mean;
            }
            return sum;
        }

        /// <summary>
        /// The number of reward indices: the reward functions, or more where the episodes hold more.
        /// </summary>
        private int IndexCount
        {
            get
            {
                var count = RewardFunctions?.Count ?? 0;
                foreach (var episode in Episodes ?? Array.Empty<EpisodeData>())
                    count = Math.Max(count, Math.Max(episode.RewardByIndex?.Length ?? 0, episode.OccurrencesByIndex?.Length ?? 0));
                return count;
            }
        }

        private float Mean(Func<EpisodeData, float> value)
        {
            if (Episodes == null || Episodes.Length == 0) return 0f;
            var sum = 0f;
            foreach (var episode in Episodes) sum += value(episode);
            return sum / Episodes.Length;
        }
    }
}
