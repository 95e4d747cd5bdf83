using System.Collections.Generic;
using System.Linq;

namespace BrivoRo.MicroMLAgents.Sensors
{
    public enum ObservationKinds
    {
        /// <summary>Shape (length).</summary>
        Vector,
        /// <summary>Shape (height, width, channels).</summary>
        Visual,
        /// <summary>Shape (maximum objects, values per object); absent objects are rows of zeros.</summary>
        VariableLength,
    }

    /// <summary>
    /// The shape of one sensor's observation. The model's input for it has this shape after the batch dimension.
    /// </summary>
    public sealed class ObservationSpec
    {
        private ObservationSpec(ObservationKinds kind, params int[] shape)
        {
            Kind = kind;
            Shape = shape;
            Size = shape.Aggregate(1, (a, b) => a * b);
        }

        public ObservationKinds Kind { get; }
        public IReadOnlyList<int> Shape { get; }

        /// <summary>The number of values.</summary>
        public int Size { get; }

        public static ObservationSpec Vector(int length) => new(ObservationKinds.Vector, length);

        public static ObservationSpec Visual(int height, int width, int channels) =>
            new(ObservationKinds.Visual, height, width, channels);

        public static ObservationSpec VariableLength(int maxNumObjects, int numValuesPerObject) =>
            new(ObservationKinds.VariableLength, maxNumObjects, numValuesPerObject);
    }
}
