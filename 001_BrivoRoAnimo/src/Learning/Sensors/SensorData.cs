using System.Collections.Generic;

namespace BrivoRo.Animo.Learning.Sensors
{
    /// <summary>
    /// What a character's sensors picked out at their latest observation: the objects its attention
    /// took in and the targets its compasses point at.
    /// </summary>
    public class SensorData
    {
        public List<GridObject> PerceivedAttentionObjects { get; } = new List<GridObject>();
        public List<GridObject> PerceivedCompassObjects { get; } = new List<GridObject>();
    }
}
