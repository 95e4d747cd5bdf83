// Stand-in for Unity Barracuda's workers, not the real package: a worker is an ONNX Runtime InferenceSession.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace Unity.Barracuda
{
    public interface IWorker : IDisposable
    {
        /// <summary>Runs the model on the named inputs; the outputs are then read with PeekOutput.</summary>
        IWorker Execute(IDictionary<string, Tensor> inputs);

        /// <summary>The named output of the last Execute, owned by the worker until the next one.</summary>
        Tensor PeekOutput(string name);
    }

    public static class WorkerFactory
    {
        public enum Device
        {
            /// <summary>
            /// Only CPU exists in this stub; Barracuda's Device also offers GPU and other backends.
            /// </summary>
            CPU,
        }

        /// <summary>
        /// The device argument is ignored here and every worker runs the model's bytes on ONNX
        /// Runtime, whereas Barracuda picks a backend by device.
        /// </summary>
        public static IWorker CreateWorker(Model model, Device device) => new OnnxWorker(model);

        private sealed class OnnxWorker : IWorker
        {
            private readonly InferenceSession _session;
            private readonly Dictionary<string, Tensor> _outputs = new();

            public OnnxWorker(Model model) => _session = new InferenceSession(model.OnnxBytes);

            public IWorker Execute(IDictionary<string, Tensor> inputs)
            {
                var values = inputs.ToDictionary(kv => kv.Key,
                    kv => OrtValue.CreateTensorValueFromMemory(kv.Value.ToReadOnlyArray(), kv.Value.shape.Select(d => (long)d).ToArray()));
                try
                {
                    using var runOptions = new RunOptions();
                    using var results = _session.Run(runOptions, values, _session.OutputNames);
                    _outputs.Clear();
                    var i = 0;
                    foreach (var result in results)
                        _outputs[_session.OutputNames[i++]] = ToTensor(result);
                }
                finally
                {
                    foreach (var value in values.Values)
                        value.Dispose();
                }
                return this;
            }

            public Tensor PeekOutput(string name) =>
                _outputs.TryGetValue(name, out var tensor) ? tensor : throw new KeyNotFoundException($"No output named {name}");

            private static Tensor ToTensor(OrtValue value)
            {
                var info = value.GetTensorTypeAndShape();
                var shape = info.Shape.Select(d => (int)d).ToArray();
                float[] data = info.ElementDataType switch
                {
                    TensorElementType.Float => value.GetTensorDataAsSpan<float>().ToArray(),
                    TensorElementType.Double => value.GetTensorDataAsSpan<double>().ToArray().Select(v => (float)v).ToArray(),
                    TensorElementType.Int32 => value.GetTensorDataAsSpan<int>().ToArray().Select(v => (float)v).ToArray(),
                    TensorElementType.Int64 => value.GetTensorDataAsSpan<long>().ToArray().Select(v => (float)v).ToArray(),
                    var other => throw new NotSupportedException($"Output of type {other}"),
                };
                return new Tensor(shape, data);
            }

            public void Dispose()
            {
                _session.Dispose();
                _outputs.Clear();
            }
        }
    }
}
