using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors
{
    /// <summary>
    /// One of an Animo's senses: it writes, for a character on its grid, observations of the shape its
    /// SensorSpec gives.
    /// </summary>
    public abstract class Sensor
    {
        /// <summary>
        /// The object kinds that one-hot observations tell apart, in TypeIds order; None and the compass-only
        /// CharacterSensor are left out.
        /// </summary>
        public static IReadOnlyList<TypeIds> ObservedKinds { get; } = EnumUtils<TypeIds>.Values
            .Where(it => it != TypeIds.None && it != TypeIds.CharacterSensor).OrderBy(it => (int)it).ToArray();

        private static readonly Dictionary<TypeIds, int> KindIndices = ObservedKinds
            .Select((kind, index) => (kind, index)).ToDictionary(it => it.kind, it => it.index);

        /// <summary>
        /// The position of a kind in ObservedKinds, or -1 for a kind that is not observed.
        /// </summary>
        public static int GetKindIndex(TypeIds typeId) => KindIndices.TryGetValue(typeId, out var index) ? index : -1;

        public abstract SensorSpec SensorSpec { get; }

        protected static float ClampUnit(float value) => Math.Clamp(value, -1f, 1f);
    }
}
