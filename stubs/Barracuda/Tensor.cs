// Stand-in for Unity Barracuda's Tensor, not the real package: a float array with a shape.
using System;
using System.Linq;

namespace Unity.Barracuda
{
    public class Tensor : IDisposable
    {
        private readonly float[] _data;

        /// <summary>Dimensions, the first being the batch.</summary>
        public readonly int[] shape;

        public Tensor(int[] shape, float[] data = null)
        {
            this.shape = (int[])shape.Clone();
            var length = shape.Aggregate(1, (a, b) => a * b);
            if (data != null && data.Length != length)
                throw new ArgumentException($"Tensor of shape ({string.Join(",", shape)}) needs {length} values, got {data.Length}");
            _data = data != null ? (float[])data.Clone() : new float[length];
        }

        public int batch => shape[0];
        /// <summary>Values per batch entry.</summary>
        public int flatWidth => batch == 0 ? 0 : _data.Length / batch;

        public float this[int b, int ch]
        {
            get => _data[b * flatWidth + ch];
            set => _data[b * flatWidth + ch] = value;
        }

        public float[] ToReadOnlyArray() => _data;

        public void Dispose()
        {
        }
    }
}
