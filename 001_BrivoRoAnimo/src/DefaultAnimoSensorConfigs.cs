using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors;

namespace BrivoRo.Animo
{
    public static class DefaultAnimoSensorConfigs
    {
        /// <summary>
        /// What every new agent starts with: a 5 by 5 view around it (as a vector), attention over the
        /// objects nearby, a compass to the nearest crystal and one to the nearest other character.
        /// </summary>
        public static List<SensorConfig> GetDefaultSensorConfigs(int agentId) => new List<SensorConfig>
        {
            new SensorConfig(SensorKinds.FlattenedGrid)
            {
                [SensorConfig.XLengthOption] = SensorConfig.DefaultGridLength,
                [SensorConfig.ZLengthOption] = SensorConfig.DefaultGridLength,
            },
            new SensorConfig(SensorKinds.Attention)
            {
                [SensorConfig.MaxNumObjectsOption] = SensorConfig.DefaultMaxNumObjects,
                [SensorConfig.RadiusOption] = SensorConfig.DefaultRadius,
            },
            CompassConfig(TypeIds.Crystal),
            CompassConfig(TypeIds.CharacterSensor),
        };

        private static SensorConfig CompassConfig(TypeIds typeId) => new SensorConfig(SensorKinds.Compass)
        {
            [SensorConfig.CompassTypeIdOption] = (int)typeId,
            [SensorConfig.CompassVariantIdOption] = 0,
            [SensorConfig.IgnoreCompassVariantIdOption] = true,
        };
    }
}
