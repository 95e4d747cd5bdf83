/*
 * Serialises a one-layer linear policy straight into ONNX protobuf bytes without an ONNX library.
 * Write first checks the shapes, then adds per sensor a Flatten, a MatMul, a weight tensor and the
 * graph input. It then sums the products with a bias tensor into the output ModelRunner expects
 * and wraps the graph in a model. The private helpers encode protobuf fields as byte arrays joined
 * by Concat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using BrivoRo.MicroMLAgents.Actuators;
using BrivoRo.MicroMLAgents.Sensors;

namespace BrivoRo.MicroMLAgents.Inference
{
    /// <summary>
    /// Writes a linear policy in the form ModelRunner reads, as an ONNX file (protobuf, opset 13):
    /// discrete_logits = bias + sum over sensors of flatten(obs_i) x weights[i].
    /// </summary>
    public static class PolicyModelWriter
    {
        /// <param name="weights">Per sensor, its observation size rows of one value per action, row-major.</param>
        /// <param name="bias">One value per action.</param>
        public static void Write(string path, IReadOnlyList<ObservationSpec> observationSpecs, ActionSpec actionSpec,
            IReadOnlyList<float[]> weights, float[] bias)
        {
            // The logits of all discrete branches lie side by side, so a policy with branches of
            // sizes 3 and 2 has 5 outputs.
            var actionCount = actionSpec.SumOfDiscreteBranchSizes;
            if (weights.Count != observationSpecs.Count || bias.Length != actionCount)
                throw new ArgumentException("One weight matrix per sensor and one bias per action are needed");

            var graph = new List<byte[]>();
            var sumInputs = new List<string>();
            for (var i = 0; i < observationSpecs.Count; i++)
            {
                var spec = observationSpecs[i];
                // For example, a sensor of Size 4 with 5 actions needs 20 weights, read as a 4 by
                // 5 matrix.
                if (weights[i].Length != spec.Size * actionCount)
                    throw new ArgumentException($"Weights of sensor {i} need {spec.Size * actionCount} values");
                var input = ModelRunner.GetObservationInputName(i);
                // Flatten collapses each observation to one row per batch entry, so MatMul with
                // the [Size, actionCount] weights yields [batch, actionCount].
                graph.Add(Node("Flatten", new[] { input }, $"flat_{i}", Bytes(5, Concat(Text(1, "axis"), Int(3, 1), Int(20, 2)))));
                graph.Add(Node("MatMul", new[] { $"flat_{i}", $"w_{i}" }, $"part_{i}"));
                graph.Add(Bytes(5, TensorProto($"w_{i}", new long[] { spec.Size, actionCount }, weights[i])));
                // The graph input gets a free batch dimension followed by the sensor's own shape.
                graph.Add(Bytes(11, ValueInfo(input, spec.Shape.Select(d => (object)d).Prepend("batch"))));
                sumInputs.Add($"part_{i}");
            }
            sumInputs.Add("bias");
            graph.Add(Node("Sum", sumInputs, ModelRunner.DiscreteLogitsOutputName));
            // The shape [1, actionCount] lets Sum broadcast the bias over the whole batch.
            graph.Add(Bytes(5, TensorProto("bias", new long[] { 1, actionCount }, bias)));
            graph.Add(Text(2, "policy"));
            graph.Add(Bytes(12, ValueInfo(ModelRunner.DiscreteLogitsOutputName, new object[] { "batch", actionCount })));

            var model = Concat(Int(1, 7), Bytes(8, Concat(Text(1, ""), Int(2, 13))), Bytes(7, Concat(graph.ToArray())));
            File.WriteAllBytes(path, model);
        }

        private static byte[] Node(string opType, IEnumerable<string> inputs, string output, byte[] attribute = null) =>
            Bytes(1, Concat(Concat(inputs.Select(it => Text(1, it)).ToArray()), Text(2, output), Text(4, opType),
                attribute ?? Array.Empty<byte>()));

        /// <summary>
        /// Writes the dims, an element type and the name, then the values as their raw in-memory
        /// float bytes with no per-value encoding.
        /// </summary>
        private static byte[] TensorProto(string name, long[] dims, float[] values) =>
            Concat(Concat(dims.Select(d => Int(1, d)).ToArray()), Int(2, 1), Text(8, name),
                Bytes(9, MemoryMarshal.AsBytes(values.AsSpan()).ToArray()));

        /// <summary>A float tensor value; a dimension is a size (int) or a free name (string).</summary>
        private static byte[] ValueInfo(string name, IEnumerable<object> dims)
        {
            var shape = dims.Select(d => Bytes(1, d is int size ? Int(1, size) : Text(2, (string)d))).ToArray();
            return Concat(Text(1, name), Bytes(2, Bytes(1, Concat(Int(1, 1), Bytes(2, Concat(shape))))));
        }

        /// <summary>
        /// Encodes a varint field, whose tag is the field number shifted left by three with wire
        /// type 0. For example, field 3 holding 1 becomes 0x18 0x01.
        /// </summary>
        private static byte[] Int(int field, long value) => Concat(Varint((ulong)field << 3), Varint((ulong)value));

        private static byte[] Text(int field, string value) => Bytes(field, Encoding.UTF8.GetBytes(value));

        /// <summary>
        /// Encodes a length-delimited field with wire type 2: the tag, then a varint length, then
        /// the bytes. Nested messages are built this way too.
        /// </summary>
        private static byte[] Bytes(int field, byte[] value) =>
            Concat(Varint((ulong)field << 3 | 2), Varint((ulong)value.Length), value);

        private static byte[] Varint(ulong value)
        {
            var bytes = new List<byte>();
            // Uses seven bits per byte, lowest first, with the top bit set on every byte but the
            // last; 300 becomes 0xAC 0x02.
            for (; value >= 0x80; value >>= 7)
                bytes.Add((byte)(value | 0x80));
            bytes.Add((byte)value);
            return bytes.ToArray();
        }

        private static byte[] Concat(params byte[][] parts)
        {
            // Sizes the result once from all the parts, then copies them in order.
            var result = new byte[parts.Sum(it => it.Length)];
            var offset = 0;
            foreach (var part in parts)
            {
                part.CopyTo(result, offset);
                offset += part.Length;
            }
            return result;
        }
    }
}
