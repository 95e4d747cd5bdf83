using System;
using System.Collections.Generic;

namespace BrivoRo.MicroMLAgents.Sensors
{
    /// <summary>
    /// Writes one observation into a flat buffer of its spec's size, row-major over the spec's shape.
    /// </summary>
    public class ObservationWriter
    {
        private readonly float[] _data;
        private readonly ObservationSpec _spec;

        internal ObservationWriter(float[] data, ObservationSpec spec)
        {
            if (data.Length != spec.Size)
                throw new ArgumentException($"Buffer of {data.Length} values for an observation of {spec.Size}");
            _data = data;
            _spec = spec;
        }

        public float this[int index]
        {
            set => _data[index] = value;
        }

        /// <summary>
        /// The value at (h, w, ch) of a visual observation.
        /// </summary>
        public float this[int h, int w, int ch]
        {
            set
            {
                if (_spec.Kind != ObservationKinds.Visual)
                    throw new InvalidOperationException($"Three-index write into a {_spec.Kind} observation");
                var shape = _spec.Shape;
                if ((uint)h >= (uint)shape[0] || (uint)w >= (uint)shape[1] || (uint)ch >= (uint)shape[2])
                    throw new IndexOutOfRangeException($"({h}, {w}, {ch}) outside ({shape[0]}, {shape[1]}, {shape[2]})");
                _data[(h * shape[1] + w) * shape[2] + ch] = value;
            }
        }

        /// <summary>
        /// Writes the values from the start of the observation.
        /// </summary>
        public void AddList(IList<float> data)
        {
            if (data.Count > _data.Length)
                throw new ArgumentException($"{data.Count} values for an observation of {_data.Length}");
            data.CopyTo(_data, 0);
        }
    }
}
