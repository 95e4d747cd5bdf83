/*
 * Turns a stored sense description into a live sensor. A SensorConfig holds a kind plus loosely
 * typed options read back from JSON. ConstructSensor reads the numbers it needs through
 * TryGetIntOption and TryGetBoolOption, each falling back to a default when the option is missing
 * or of the wrong type, and then builds the sensor matching the kind. The indexer is the single
 * path by which options are read and written.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors.Attention;
using BrivoRo.Animo.Learning.Sensors.Grid;
using BrivoRo.Animo.Learning.Sensors.Vector;
using BrivoRo.Animo.Serialization;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Learning.Sensors
{
    /// <summary>
    /// Each kind maps to one branch of ConstructSensor; a kind without a branch there makes
    /// construction throw ArgumentOutOfRangeException.
    /// </summary>
    public enum SensorKinds
    {
        Grid,
        FlattenedGrid,
        Attention,
        Compass,
    }

    /// <summary>
    /// One sense of an agent as it is stored: its kind and its options by name (numbers and flags, kept
    /// as plain JSON values so that the file stays editable).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SensorConfig
    {
        public const string XLengthOption = "XLength";
        public const string ZLengthOption = "ZLength";
        public const string MaxNumObjectsOption = "MaxNumObjects";
        public const string RadiusOption = "Radius";
        public const string CompassTypeIdOption = "CompassTypeId";
        public const string CompassVariantIdOption = "CompassVariantId";
        public const string IgnoreCompassVariantIdOption = "IgnoreCompassVariantId";

        public const int DefaultGridLength = 5;
        public const int DefaultMaxNumObjects = 8;
        public const int DefaultRadius = 4;

        public SensorConfig() { }

        public SensorConfig(SensorKinds kind) => Kind = kind;

        [JsonProperty, JsonConverter(typeof(EnumNameConverter))]
        public SensorKinds Kind { get; set; }

        [JsonProperty]
        public Dictionary<string, object> Options { get; set; } = new Dictionary<string, object>();

        public object this[string option]
        {
            // A missing option reads as null, which the typed readers treat as absent. Setting
            // null stores the key with a null value rather than removing it.
            get => Options.TryGetValue(option, out var value) ? value : null;
            set => Options[option] = value;
        }

        /// <summary>
        /// False, with value set to defaultValue, when the option is absent or not a whole number.
        /// </summary>
        public bool TryGetIntOption(string option, out int value, int defaultValue = 0)
        {
            value = defaultValue;
            switch (this[option])
            {
                // A double such as 5.0 or a numeric string matches no case, so it gives the
                // default and false.
                case int i:
                    value = i;
                    return true;
                // Newtonsoft.Json reads whole numbers into an object as long, so values loaded
                // from a file arrive through this case. A long outside the int range, such as
                // 3000000000, falls to default and returns false.
                case long l when l >= int.MinValue && l <= int.MaxValue:
                    value = (int)l;
                    return true;
                // Enum values set in code, such as a TypeIds, count as their underlying integer.
                case Enum e:
                    value = Convert.ToInt32(e);
                    return true;
                default:
                    return false;
            }
        }

        public bool TryGetBoolOption(string option, out bool value, bool defaultValue = false)
        {
            // Only a real bool counts; a string such as "true" returns false and gives
            // defaultValue.
            var found = this[option] is bool;
            value = found ? (bool)this[option] : defaultValue;
            return found;
        }

        /// <summary>
        /// compassId is the compass's place among the agent's compass configs.
        /// </summary>
        public Sensor ConstructSensor(int compassId)
        {
            // Both lengths are read for every kind though only the grid kinds use them; with
            // neither option set the grid is 5 by 5.
            TryGetIntOption(XLengthOption, out var xLength, DefaultGridLength);
            TryGetIntOption(ZLengthOption, out var zLength, DefaultGridLength);
            switch (Kind)
            {
                case SensorKinds.Grid:
                    return new GridSensor(xLength, zLength);
                case SensorKinds.FlattenedGrid:
                    return new FlattenedGridSensor(xLength, zLength);
                case SensorKinds.Attention:
                    TryGetIntOption(MaxNumObjectsOption, out var maxNumObjects, DefaultMaxNumObjects);
                    TryGetIntOption(RadiusOption, out var radius, DefaultRadius);
                    return new AttentionSensor(maxNumObjects, radius);
                case SensorKinds.Compass:
                    // With no type given the compass targets TypeIds.None, for which CompassSensor
                    // never finds a target. The variant is ignored unless the option says
                    // otherwise.
                    TryGetIntOption(CompassTypeIdOption, out var typeId, (int)TypeIds.None);
                    TryGetIntOption(CompassVariantIdOption, out var variantId, 0);
                    TryGetBoolOption(IgnoreCompassVariantIdOption, out var ignoreVariantId, true);
                    return new CompassSensor(compassId, (TypeIds)typeId, variantId, ignoreVariantId);
                default:
                    throw new ArgumentOutOfRangeException(nameof(Kind), Kind, null);
            }
        }
    }
}
