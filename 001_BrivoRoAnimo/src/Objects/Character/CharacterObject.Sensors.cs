using BrivoRo.Animo.Learning.Sensors;

namespace BrivoRo.Animo.Objects.Character
{
    public partial class CharacterObject
    {
        private SensorData _sensorData;

        /// <summary>
        /// What this character's sensors perceived at their latest observation (empty until they
        /// observe). Not saved: a copied character starts with none.
        /// </summary>
        public SensorData GetOrGenerateSensorData() => _sensorData ??= new SensorData();
    }
}
