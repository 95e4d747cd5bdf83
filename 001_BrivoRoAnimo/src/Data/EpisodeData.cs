using System;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Data
{
    /// <summary>
    /// The figures of one training episode: its length and, per reward function index, the reward it
    /// earned and how often the reward was given.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EpisodeData
    {
        public EpisodeData() { }

        public EpisodeData(int stepCount, float[] rewardByIndex, int[] occurrencesByIndex)
        {
            StepCount = stepCount;
            RewardByIndex = rewardByIndex;
            OccurrencesByIndex = occurrencesByIndex;
        }

        [JsonProperty]
        public int StepCount { get; set; }

        [JsonProperty]
        public float[] RewardByIndex { get; set; } = Array.Empty<float>();

        [JsonProperty]
        public int[] OccurrencesByIndex { get; set; } = Array.Empty<int>();

        public float GetReward(int index) => RewardByIndex != null && index < RewardByIndex.Length ? RewardByIndex[index] : 0f;

        public int GetOccurrences(int index) => OccurrencesByIndex != null && index < OccurrencesByIndex.Length ? OccurrencesByIndex[index] : 0;
    }
}
