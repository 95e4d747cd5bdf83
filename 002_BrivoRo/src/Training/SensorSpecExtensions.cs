/*
 * Maps a sensor spec to the matching observation spec by sensor type: vector specs keep their
 * length, visual specs take their grid shape, and attention specs become variable-length.
 */
using System;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.MicroMLAgents.Sensors;

namespace Training
{
    public static class SensorSpecExtensions
    {
        public static ObservationSpec ToObservationSpec(this SensorSpec sensorSpec)
        {
            switch (sensorSpec.SensorType)
            {
                case SensorTypes.Vector:
                    return ObservationSpec.Vector(sensorSpec.VectorLength);
                case SensorTypes.Visual:
                    // Visual takes the Z length first, then X, then channels, which is not the X,
                    // Z order the grid shape uses elsewhere.
                    return ObservationSpec.Visual(sensorSpec.GridShape.ZLength, sensorSpec.GridShape.XLength, sensorSpec.GridShape.ChannelsLength);
                case SensorTypes.Attention:
                    return ObservationSpec.VariableLength(sensorSpec.AttentionShape.MaxNumObjects, sensorSpec.AttentionShape.NumValuesPerObject);
                default:
                    // Any other sensor type throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
