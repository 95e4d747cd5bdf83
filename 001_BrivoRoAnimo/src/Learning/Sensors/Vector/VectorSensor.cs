using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Vector
{
    public abstract class VectorSensor : Sensor
    {
        public int Length => SensorSpec.VectorLength;

        /// <summary>
        /// Writes Length values into observations from offset on.
        /// </summary>
        public abstract void GetObservations(CharacterObject character, float[] observations, int offset);
    }
}
