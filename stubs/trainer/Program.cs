// Stand-in for the trainer host (the learning program that train.sh starts); not the real thing. It plays
// the level with random actions and writes checkpoints in the form the game reads; it learns nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Serialization;
using BrivoRo.MicroMLAgents.Actuators;
using BrivoRo.MicroMLAgents.Inference;
using Newtonsoft.Json;
using Training;

namespace BrivoRo.Trainer
{
    /// <summary>
    /// What TrainingSession writes into the session folder.
    /// </summary>
    public class Initializer
    {
        [JsonProperty] public string SessionId { get; set; }
        [JsonProperty] public LevelData Level { get; set; }
        [JsonProperty] public List<AgentData> Agents { get; set; } = new List<AgentData>();
        [JsonProperty] public string CheckpointDirectory { get; set; }
    }

    public static class Program
    {
        private const int DefaultEpisodeLength = 200;
        private const int MaxEpisodesPerCheckpoint = 20;
        private static readonly TimeSpan CheckpointInterval = TimeSpan.FromSeconds(2);
        private static readonly Random Random = new Random();
        private static long _lastTimestamp;

        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[1], out var gamePid))
            {
                Console.Error.WriteLine("usage: train.sh <initializer path> <game pid>");
                return 2;
            }

            var initializer = AnimoSerializer.FromJson<Initializer>(File.ReadAllText(args[0]));
            var level = initializer.Level;
            var agents = initializer.Agents;
            var actionSpec = ActionSpec.MakeDiscrete(Enum.GetValues(typeof(CharacterObject.Actions)).Length);
            var evaluators = agents.Select(it => new RewardEvaluator(it.Id, it.CurrentRewards)).ToArray();
            var episodes = agents.Select(_ => new List<EpisodeData>()).ToArray();
            Console.WriteLine($"Session {initializer.SessionId}: training {agents.Count} agent(s) on level {level.Id}");

            while (IsRunning(gamePid))
            {
                var started = Stopwatch.StartNew();
                for (var n = 0; n < MaxEpisodesPerCheckpoint && started.Elapsed < CheckpointInterval && IsRunning(gamePid); n++)
                {
                    var stepCount = RunEpisode(level, agents, evaluators);
                    for (var i = 0; i < agents.Count; i++)
                    {
                        var rewards = agents[i].CurrentRewards;
                        episodes[i].Add(new EpisodeData(stepCount,
                            rewards.Select((_, r) => evaluators[i].GetTotalReward(r)).ToArray(),
                            rewards.Select((_, r) => evaluators[i].GetOccurrences(r)).ToArray()));
                    }
                }
                for (var i = 0; i < agents.Count && episodes[i].Count > 0; i++)
                {
                    WriteCheckpoint(initializer, agents[i], episodes[i].ToArray(), actionSpec);
                    episodes[i].Clear();
                }

                var rest = CheckpointInterval - started.Elapsed;
                if (rest > TimeSpan.Zero) Thread.Sleep(rest);
            }

            Console.WriteLine($"Session {initializer.SessionId}: the game is gone, training ends");
            return 0;
        }

        private static bool IsRunning(int pid)
        {
            try
            {
                using var process = Process.GetProcessById(pid);
                return !process.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// One episode on a wiggled copy of the level; the agents' characters act at random among the actions
        /// their mask allows. Returns its step count, leaving each evaluator with the episode's totals.
        /// </summary>
        private static int RunEpisode(LevelData level, List<AgentData> agents, RewardEvaluator[] evaluators)
        {
            var grid = level.SavedGrid.Copy();
            level.ObjectWiggle.WiggleObjects(grid, Random);
            level.CharacterWiggle.WiggleCharacters(grid, Random);
            level.BlockWiggle.WiggleBlocks(grid, Random);

            var runner = grid.SimulationRunner;
            foreach (var evaluator in evaluators)
            {
                evaluator.ClearTotals();
                runner.observers.Add(evaluator);
            }

            var agentIds = agents.Select(it => it.Id).ToHashSet();
            var masks = new bool[Enum.GetValues(typeof(CharacterObject.Actions)).Length];
            var stepLimit = level.EndConditions?.StepLimit ?? DefaultEpisodeLength;
            do
            {
                foreach (var character in grid.Characters)
                {
                    if (!agentIds.Contains(character.CharacterId)) continue;
                    CharacterActionMask.ApplyActionMask(character, masks);
                    var allowed = Enumerable.Range(0, masks.Length).Where(i => !masks[i]).ToArray();
                    character.NextAction = (CharacterObject.Actions)allowed[Random.Next(allowed.Length)];
                }
                runner.Simulate();
                foreach (var evaluator in evaluators) evaluator.ClearExecutionCounts();
            } while (runner.StepCount < stepLimit && !(level.EndConditions?.IsMet(grid, runner.StepCount) ?? false));

            foreach (var evaluator in evaluators) runner.observers.Remove(evaluator);
            return runner.StepCount;
        }

        /// <summary>
        /// Writes &lt;timestamp&gt;.pt, .onnx, then .json (renamed into place last) into the agent's folder,
        /// so a checkpoint is complete once its .json appears.
        /// </summary>
        private static void WriteCheckpoint(Initializer initializer, AgentData agent, EpisodeData[] episodes, ActionSpec actionSpec)
        {
            var timestamp = Math.Max((DateTime.UtcNow - DateTime.UnixEpoch).Ticks / 10, _lastTimestamp + 1);
            _lastTimestamp = timestamp;
            var directory = Path.Combine(initializer.CheckpointDirectory, agent.Id.ToString());
            Directory.CreateDirectory(directory);
            var basePath = Path.Combine(directory, timestamp.ToString());

            var specs = agent.ConstructSensors().Select(it => it.SensorSpec.ToObservationSpec()).ToArray();
            var actionCount = actionSpec.SumOfDiscreteBranchSizes;
            var weights = specs.Select(spec => RandomValues(spec.Size * actionCount, 0.1f)).ToList();
            var bias = RandomValues(actionCount, 1f);
            PolicyModelWriter.Write(basePath + ".onnx", specs, actionSpec, weights, bias);

            using (var pt = new BinaryWriter(File.Create(basePath + ".pt")))
            {
                pt.Write("BrivoRo trainer stand-in state");
                foreach (var value in weights.SelectMany(it => it).Concat(bias)) pt.Write(value);
            }

            var checkpoint = new CheckpointData(agent.Id, timestamp, initializer.SessionId)
            {
                RewardFunctions = agent.CurrentRewards,
                Episodes = episodes,
            };
            File.WriteAllText(basePath + ".tmp", AnimoSerializer.ToJson(checkpoint));
            File.Move(basePath + ".tmp", basePath + ".json");
            Console.WriteLine($"Checkpoint {basePath}: {episodes.Length} episode(s), mean reward {checkpoint.MeanReward}");
        }

        private static float[] RandomValues(int count, float range)
        {
            var values = new float[count];
            for (var i = 0; i < count; i++) values[i] = (float)(Random.NextDouble() * 2 - 1) * range;
            return values;
        }
    }
}
