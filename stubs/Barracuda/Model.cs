// Stand-in for Unity Barracuda's model and converter, not the real package: the model is run by ONNX Runtime.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ML.OnnxRuntime;

namespace Unity.Barracuda
{
    /// <summary>An ONNX model read into memory, with the names and shapes of its inputs and outputs.</summary>
    public class Model
    {
        public struct Input
        {
            public string name;
            /// <summary>Dimensions as the file gives them; -1 for a free one (the batch, usually).</summary>
            public int[] shape;
        }

        public readonly List<Input> inputs = new();
        public readonly List<string> outputs = new();

        internal byte[] OnnxBytes { get; }

        internal Model(byte[] onnxBytes)
        {
            OnnxBytes = onnxBytes;
            using var session = new InferenceSession(onnxBytes);
            foreach (var (name, meta) in session.InputMetadata)
                inputs.Add(new Input { name = name, shape = meta.Dimensions.ToArray() });
            outputs.AddRange(session.OutputMetadata.Keys);
        }
    }
}

namespace Unity.Barracuda.ONNX
{
    public class ONNXModelConverter
    {
        /// <summary>The flags tune Barracuda's own import; ONNX Runtime runs the file as it is, so they change nothing.</summary>
        public ONNXModelConverter(bool treatErrorsAsWarnings, bool adjustQuadStrips, bool readWeightsIntoCPUCache)
        {
        }

        /// <summary>Reads and checks the .onnx file at <paramref name="filePath"/>; throws if ONNX Runtime cannot load it.</summary>
        public Model Convert(string filePath) => new(File.ReadAllBytes(filePath));
    }
}
