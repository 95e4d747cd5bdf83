using System;
using System.Collections.Generic;
using Training;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.MicroMLAgents.Actuators;
using BrivoRo.MicroMLAgents.Inference;
using BrivoRo.MicroMLAgents.Sensors;
using Unity.Barracuda.ONNX;
using UnityEngine;
using WorkerFactory = Unity.Barracuda.WorkerFactory;


/// <summary>
///  Handles the loading of the database of neural network models into executable format.
///  Selects the right checkpoint for each agent and keeps the loaded models ready to run. 
/// </summary>
public class AgentModelManager : IDisposable
{
    /// <summary>
    /// Loads models for existing agents, then listens for table changes to reload when the
    /// checkpoint changes.
    /// </summary>
    public AgentModelManager(AnimoDatabase db)
    {
        _db = db;
        
        // Initial load of any fresh Agent weights
        foreach (var agent in db.Agents)
            LoadModelIfNeeded(_db, agent);
        
        _db.Agents.TableModified += OnAgentTableModified;
    }
    
    
    private readonly AnimoDatabase _db;

    /// <summary>
    /// Loaded runners, keyed by agent id; they are disposed when replaced or cleared.
    /// </summary>
    private readonly Dictionary<int, ModelRunner> _runnerCache = new();

    /// <summary>
    /// Checkpoint currently loaded for each agent, used to skip reloads.
    /// </summary>
    private readonly Dictionary<int, CheckpointId> _currentCpId = new();

    /// <summary>
    /// Checkpoint requested for each agent; UpdateModel refuses any other checkpoint.
    /// </summary>
    private readonly Dictionary<int, CheckpointId> _targetCpId = new();

    private readonly Dictionary<int, ONNXModelConverter> _converterDictionary = new();

    // Callback for Animo Database when an agent is modified.  Used to load new Agent Brain files.
    private void OnAgentTableModified(AgentData agent, ModificationType modificationType) 
        => LoadModelIfNeeded(_db, agent);
    
    /// <summary>
    /// Does nothing if the selected checkpoint is already loaded; otherwise loads it, or clears the
    /// model in live mode.
    /// </summary>
    private void LoadModelIfNeeded(AnimoDatabase db, AgentData agent)
    {
        var agentId = agent.Id;
        var cpId = agent.SelectedCheckpointId;
        
        // Check to see if we've already got this checkpoint
        if (_currentCpId.TryGetValue(agentId, out var existingId) && existingId == cpId)
            return;
        
        // If the checkpoint id has a 0 timestamp, that signifies 'LIVE' Mode is selected.  No
        // neural network is loaded for it.
        if (cpId.Timestamp == 0)
        {
            // The target is set before the update because UpdateModel throws for a checkpoint that
            // is not the target.
            _targetCpId[agentId] = cpId;
            UpdateModel(cpId, null);
        }
        else
        {
            // note: only create things that are sure to exist.
            if (!_converterDictionary.TryGetValue(agentId, out var converter) || converter == null)
            {
                // Setup ONNX Model Converter settings.
                const bool treatErrorsAsWarnings = true;
                const bool adjustQuadStrips = false;
                const bool readWeightsIntoCPUCache = true;
                
                // One converter is kept per agent and reused across later checkpoint changes.
                _converterDictionary.Add(agentId, converter = new ONNXModelConverter(
                    treatErrorsAsWarnings, adjustQuadStrips, readWeightsIntoCPUCache));
            }

            try
            {
                // Find model file for agent ID
                var fname = db.Paths.GetAgentModelFilePath(agentId);
                
                // Create new ML-Agents for that agent

                // Read sensor data from database
                var agentData = db.Agents.Get(cpId.AgentId);
                var agentIdStr = agentId.ToString();
            
                var obsSpecs = new List<ObservationSpec>();

                // One observation spec is built for each sensor the agent data constructs, in the
                // sensors' order.
                foreach (Sensor sensor in agentData.ConstructSensors())
                {
                    obsSpecs.Add(
                        sensor.SensorSpec.ToObservationSpec()
                    );
                }
                
                // Create Action Space Spec
                var actionSpec = ActionSpec.MakeDiscrete(new[] {Enum.GetValues(typeof(CharacterObject.Actions)).Length});
                
                // The target is set before converting, so if conversion throws, the target differs
                // from the current checkpoint and the old runner stays in place.
                _targetCpId[agentId] = cpId;

                var model = converter.Convert(fname);

                var runner = new ModelRunner(agentIdStr, model, WorkerFactory.Device.CPU);
                runner.Initialize(obsSpecs, actionSpec);
            
                UpdateModel(cpId, runner);
            }
            catch (Exception ex)
            {
                // Load failures are logged and do not rethrow, so one bad model file does not stop
                // other agents loading.
                Debug.LogException(ex);
            }
        }
    }

    private void UpdateModel(CheckpointId newCheckpointId, ModelRunner runner)
    {
        // Keyed by the checkpoint's agent id, which the caller takes from the same checkpoint.
        var agentId = newCheckpointId.AgentId;
        var targetCpId = _targetCpId.TryGetValue(agentId, out var target) ? target : (CheckpointId?)null;
        if (targetCpId != newCheckpointId)
            throw new Exception("Cannot Update Model without first setting it as target.");
    
        _currentCpId[agentId] = newCheckpointId;

        // Get existing runner, and cleanup
        if (_runnerCache.TryGetValue(agentId, out var existingRunner)) existingRunner?.Dispose();

        // No model needed.
        if (runner == null) _runnerCache.Remove(agentId);

        // Store the new runner
        else _runnerCache[agentId] = runner;
    }

    public void Dispose()
    {
        _db.Agents.TableModified -= OnAgentTableModified;

        // Converters are dropped without disposal; only runners are disposed.
        foreach (var entry in _runnerCache.Values) 
            entry.Dispose();
        _converterDictionary.Clear();
        _runnerCache.Clear();
        _currentCpId.Clear();
        _targetCpId.Clear();
    }

    /// <summary>
    /// Returns false when no runner is cached; _currentCpId is left as is, so re-selecting the same
    /// checkpoint will not reload it.
    /// </summary>
    public bool ClearAgentModel(int characterId)
    {
        var hasModel = _runnerCache.TryGetValue(characterId, out var runner);
        if (!hasModel) return false;
        
        var success = _runnerCache.Remove(characterId);
        if (!success) return false;
        
        runner?.Dispose();
        return true;
    }

    public ModelRunner GetAgentModel(int? characterId)
    {
        // A null id yields no model.
        if (characterId is not { } id)
            return null;
        
        return _runnerCache.TryGetValue(id, out var model) ? model : null;
    }
}
