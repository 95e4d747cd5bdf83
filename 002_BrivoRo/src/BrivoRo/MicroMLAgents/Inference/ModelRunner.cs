using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.MicroMLAgents.Actuators;
using BrivoRo.MicroMLAgents.Sensors;
using Unity.Barracuda;

namespace BrivoRo.MicroMLAgents.Inference
{
    /// <summary>
    /// Runs an agent's policy model. The model takes one float input per sensor, named
    /// <see cref="GetObservationInputName"/>(sensor index), shaped (batch, ObservationSpec.Shape...); it gives
    /// <see cref="DiscreteLogitsOutputName"/>, shaped (batch, sum of branch sizes): a score per action of each
    /// branch, branches in order. The runner picks, in each branch, the allowed action with the highest score.
    /// </summary>
    public class ModelRunner : IDisposable
    {
        public const string ObservationInputPrefix = "obs_";
        public const string DiscreteLogitsOutputName = "discrete_logits";

        public static string GetObservationInputName(int sensorIndex) => ObservationInputPrefix + sensorIndex;

        private readonly string _name;
        private readonly Model _model;
        private readonly WorkerFactory.Device _device;
        private IWorker _worker;
        private ObservationSpec[] _observationSpecs;
        private ActionSpec _actionSpec;

        public ModelRunner(string name, Model model, WorkerFactory.Device device)
        {
            _name = name;
            _model = model;
            _device = device;
        }

        /// <summary>
        /// Checks the model's inputs and output against the specs and makes it ready to run; throws if they
        /// do not fit.
        /// </summary>
        public void Initialize(IEnumerable<ObservationSpec> observationSpecs, ActionSpec actionSpec)
        {
            var specs = observationSpecs.ToArray();
            for (var i = 0; i < specs.Length; i++)
            {
                var inputName = GetObservationInputName(i);
                var input = _model.inputs.FirstOrDefault(it => it.name == inputName);
                if (input.name == null)
                    throw new InvalidOperationException($"Model {_name} has no input {inputName}");
                var expected = specs[i].Shape;
                if (input.shape.Length != expected.Count + 1 || expected.Where((d, j) => input.shape[j + 1] != d && input.shape[j + 1] >= 0).Any())
                    throw new InvalidOperationException(
                        $"Model {_name} input {inputName} is ({string.Join(",", input.shape)}), expected (batch,{string.Join(",", expected)})");
            }
            if (_model.inputs.Count != specs.Length)
                throw new InvalidOperationException($"Model {_name} has {_model.inputs.Count} inputs for {specs.Length} sensors");
            if (!_model.outputs.Contains(DiscreteLogitsOutputName))
                throw new InvalidOperationException($"Model {_name} has no output {DiscreteLogitsOutputName}");

            _worker?.Dispose();
            _worker = WorkerFactory.CreateWorker(_model, _device);
            _observationSpecs = specs;
            _actionSpec = actionSpec;
        }

        /// <summary>
        /// Has the agent write its observations, runs the model on them and sets the agent's ActionBuffer to
        /// the highest-scoring action of each branch that its DiscreteActionMasks allows (the first action
        /// where it allows none).
        /// </summary>
        public void Decide(IAgent agent)
        {
            if (_worker == null)
                throw new InvalidOperationException($"Model {_name} is not initialized");

            var inputs = new Dictionary<string, Tensor>();
            try
            {
                for (var i = 0; i < _observationSpecs.Length; i++)
                {
                    var spec = _observationSpecs[i];
                    var data = new float[spec.Size];
                    var written = agent.WriteObservation(new ObservationWriter(data, spec), i);
                    if (written != spec.Size)
                        throw new InvalidOperationException($"Sensor {i} wrote {written} values, model {_name} takes {spec.Size}");
                    inputs[GetObservationInputName(i)] = new Tensor(spec.Shape.Prepend(1).ToArray(), data);
                }
                _worker.Execute(inputs);
            }
            finally
            {
                foreach (var tensor in inputs.Values)
                    tensor.Dispose();
            }

            var logits = _worker.PeekOutput(DiscreteLogitsOutputName);
            if (logits.flatWidth != _actionSpec.SumOfDiscreteBranchSizes)
                throw new InvalidOperationException(
                    $"Model {_name} gives {logits.flatWidth} logits for {_actionSpec.SumOfDiscreteBranchSizes} actions");

            var masks = agent.DiscreteActionMasks;
            var actions = new int[_actionSpec.NumDiscreteActions];
            var offset = 0;
            for (var branch = 0; branch < actions.Length; branch++)
            {
                var best = -1;
                for (var action = 0; action < _actionSpec.BranchSizes[branch]; action++)
                {
                    var index = offset + action;
                    if (masks != null && index < masks.Length && masks[index]) continue;
                    if (best < 0 || logits[0, index] > logits[0, offset + best]) best = action;
                }
                actions[branch] = Math.Max(best, 0);
                offset += _actionSpec.BranchSizes[branch];
            }
            agent.ActionBuffer = new ActionBuffers(actions);
        }

        public void Dispose()
        {
            _worker?.Dispose();
            _worker = null;
        }
    }
}
