/*
 * Wraps a character as a learning agent. The constructor loads the agent's stored data, or creates
 * and saves a default record, then builds the sensors from it. It also derives one observation
 * spec per sensor, a discrete action spec and a reward evaluator. For each sensor index,
 * WriteObservation first refreshes the action masks and then writes that sensor's values,
 * returning how many it wrote. CharacterAction turns the first discrete action into a character
 * action. BeforeStep clears the evaluator's execution counts, and Update pushes the current
 * rewards and re-syncs compass sensors with their stored configs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Learning.Sensors.Attention;
using BrivoRo.Animo.Learning.Sensors.Grid;
using BrivoRo.Animo.Learning.Sensors.Vector;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.MicroMLAgents.Actuators;
using BrivoRo.MicroMLAgents.Sensors;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace Training
{
    public class AnimoAgent : IAgent
    {
        public CharacterObject Character { get; }
        public ObservationSpec[] SensorObservationSpecs { get; }
        public ActionSpec ActionSpec { get; }
        public List<float> Memory { get; }
        public ActionBuffers ActionBuffer { get; set; }
        public bool[] DiscreteActionMasks { get; }

        public Sensor[] Sensors { get; }
        
        public BrivoRo.Animo.Data.AgentData AgentData { get; }
        public RewardEvaluator RewardEvaluator { get; }

        public AnimoAgent(CharacterObject character)
        {
            var agentId = character.CharacterId;
            // Zero counts as an unset id and throws before any database lookup.
            if(agentId == 0) throw new Exception("Unset character id");
            
            var agentTable = AnimoSystem.Database.Agents;

            var agentData = agentTable.Get(agentId);
            // With no stored record, a new one with default sensor configs for this id is built
            // and written with Update before the agent uses it.
            if (agentData == null)
            {
                agentData = new BrivoRo.Animo.Data.AgentData {Id = agentId, SensorConfigs = DefaultAnimoSensorConfigs.GetDefaultSensorConfigs(agentId)};
                agentTable.Update(agentData);
            }

            AgentData = agentData;

            // One mask entry per Actions enum value, all starting false.
            DiscreteActionMasks = EnumUtils<CharacterObject.Actions>.Values.Select(it => false).ToArray();
            Character = character;
            Sensors = agentData.ConstructSensors();
            // Sized from the same Actions enum as the mask array, so there is one discrete choice
            // per action.
            ActionSpec = ActionSpec.MakeDiscrete(Enum.GetValues(typeof(CharacterObject.Actions)).Length);
            
            Memory = new List<float>();

            SensorObservationSpecs = new ObservationSpec[Sensors.Length];

            // Specs stay parallel to Sensors by index, so the sensorIndex passed to
            // WriteObservation names the same sensor in both arrays.
            for (var i = 0; i < Sensors.Length; i++)
            {
                SensorObservationSpecs[i] = Sensors[i].SensorSpec.ToObservationSpec();
            }

            RewardEvaluator = new RewardEvaluator(agentData.Id, agentData.CurrentRewards);
        }
        
        public void SubscribeEvaluatorToSimulationRunner(SimulationRunner simulationRunner) => simulationRunner.observers.Add(RewardEvaluator);
        public void UnsubscribeEvaluatorFromSimulationRunner(SimulationRunner simulationRunner) => simulationRunner.observers.Remove(RewardEvaluator);

        
        /// <summary>
        /// Only DiscreteActions[0] is read; for example 5 gives GrabItem, and any value outside 0–6
        /// falls back to None.
        /// </summary>
        public CharacterObject.Actions CharacterAction => ActionBuffer.DiscreteActions[0] switch
        {
            0 => CharacterObject.Actions.None,
            1 => CharacterObject.Actions.Up,
            2 => CharacterObject.Actions.Right,
            3 => CharacterObject.Actions.Down,
            4 => CharacterObject.Actions.Left,
            5 => CharacterObject.Actions.GrabItem,
            6 => CharacterObject.Actions.DropItem,
            _ => CharacterObject.Actions.None,
        };
        
        
        public int WriteObservation(ObservationWriter writer, int sensorIndex)
        {
            // Masks are recomputed on every call, so once for each sensor written in a step.
            CharacterActionMask.ApplyActionMask(Character, DiscreteActionMasks);

            var sensor = Sensors[sensorIndex];

            switch (sensor)
            {
                case VectorSensor vectorSensor:
                    // The array has exactly the sensor's Length and is filled from offset 0, so
                    // the returned count equals what AddList appended.
                    var rValue = new float[vectorSensor.Length];
                    vectorSensor.GetObservations(Character, rValue, 0);

                    writer.AddList(rValue);
                    
                     return rValue.Length;
                case AttentionSensor attentionSensor:
                    var shape = attentionSensor.SensorSpec.AttentionShape;
                    var arr = new float[shape.MaxNumObjects, shape.NumValuesPerObject];
                    attentionSensor.GetAttentionObservations(Character, arr);

                    for (var i = 0; i < shape.MaxNumObjects; i++)
                    {
                        for (var j = 0; j < shape.NumValuesPerObject; j++)
                        {
                            // Flattens object by object: with 3 values per object, object 2 value
                            // 1 lands at index 2*3+1 = 7.
                            writer[i * shape.NumValuesPerObject + j] = arr[i, j];
                        }
                    }
                return shape.MaxNumObjects * shape.NumValuesPerObject;
                
                case GridSensor gridSensor:
                    var grid = gridSensor.GridShape;
                    // Dimensions are X, Z, channels; the returned Length is their product, for
                    // example 8×8×3 = 192.
                    var whcObservation = new float[grid.XLength, grid.ZLength, grid.ChannelsLength];
                    
                    gridSensor.GetGridObservations(Character, whcObservation);
                    writer.Write3DArray(whcObservation);
                    return whcObservation.Length;
                default:
                    // Any sensor type other than vector, attention or grid throws.
                    throw new ArgumentOutOfRangeException(nameof(sensor));
            }

        }
        
        public void BeforeStep() => RewardEvaluator.ClearExecutionCounts();

        public void Update()
        {
            // Runs on every Update, so changes to AgentData.CurrentRewards reach the evaluator.
            RewardEvaluator.SetRewards(AgentData.CurrentRewards);
            SyncCompassesWithAgentData();
        }

        public void SyncCompassesWithAgentData()
        {
            foreach (var sensor in Sensors)
            {
                // Only compass sensors are synced; all others are skipped.
                if (sensor is not CompassSensor compassSensor) continue;

                var (compassId, compassType, compassVariantId, ignoreVariantId) = compassSensor.GetCompassParameters();
                var compassConfig = AgentData.GetCompassSensorConfig(compassId);
                if (compassConfig == null)
                {
                    Debug.LogError($"Compass with {compassId} not found in {AgentData}");
                    // break, not continue: a missing config stops the sync for every remaining
                    // sensor.
                    break;
                }

                
                // The -1 default marks a missing option, which is logged and also ends the loop.
                compassConfig.TryGetIntOption("CompassTypeId", out var compassTypeIdInt, -1);

                if (compassTypeIdInt == -1)
                {
                    Debug.LogError("Invalid compass typeId property");
                    break;
                }

                var compassTypeId = (TypeIds) compassTypeIdInt;
                
                // A missing variant id defaults to 0, and a missing ignore flag defaults to true.
                compassConfig.TryGetIntOption("CompassVariantId", out var newCompassVariantId, 0);
                compassConfig.TryGetBoolOption("IgnoreCompassVariantId", out var newIgnoreVariantId, true);

                
                // The compass is rebuilt only when its type, variant id or ignore flag differs
                // from the stored config.
                if (compassType == compassTypeId && compassVariantId == newCompassVariantId && ignoreVariantId == newIgnoreVariantId) continue;
                
                compassSensor.UpdateCompass(compassTypeId, newCompassVariantId, newIgnoreVariantId);
            }
        }
    }
}
