using Newtonsoft.Json;

namespace BrivoRo.Animo.Data
{
    /// <summary>
    /// A stored level: its grid as saved, when its training episodes end and how much each episode
    /// shuffles it. Stored by AnimoDatabase as Levels/&lt;Id&gt;.json.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LevelData
    {
        [JsonProperty]
        public string Id { get; set; }

        [JsonProperty]
        public VoxelGrid SavedGrid { get; set; }

        [JsonProperty]
        public EndConditions EndConditions { get; set; } = new EndConditions();

        [JsonProperty]
        public Wiggle ObjectWiggle { get; set; }

        [JsonProperty]
        public Wiggle CharacterWiggle { get; set; }

        [JsonProperty]
        public Wiggle BlockWiggle { get; set; }
    }
}
