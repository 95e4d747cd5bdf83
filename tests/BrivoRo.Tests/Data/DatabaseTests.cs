/*
 * Tests AnimoDatabase against a real folder in the temp directory that is unique to each test and
 * deleted in Dispose. Each test writes through one database, then calls Open again on the same
 * folder so values must come back from disk. Agents with rewards and sensor configs, checkpoints
 * with model bytes, and levels with saved grids are read back. Pruning, deleting, clearing and
 * saving historic models are checked for their effect on files. Open pairs construction with
 * Initialize, and every test goes through it before touching a table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Rewards;
using Xunit;

namespace BrivoRo.Tests.Data
{
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so the GUID gives every test its own
        /// folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brivoro-db-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // A recursive delete removes the agent folders and checkpoint files the test created.
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        private AnimoDatabase Open()
        {
            var db = new AnimoDatabase(_folder);
            db.Initialize();
            return db;
        }

        /// <summary>
        /// Builds two episodes. The first has reward 2 × occurrences and that count at index 0, and
        /// the second has zeros. With occurrences 3, the means over both episodes are a reward of
        /// (6+0)/2 = 3 and occurrences of (3+0)/2 = 1.5.
        /// </summary>
        private static CheckpointData Checkpoint(int agentId, long timestamp, string session, int occurrences) =>
            new CheckpointData(agentId, timestamp, session)
            {
                Episodes = new[] { new EpisodeData(50, new[] { 2f * occurrences }, new[] { occurrences }), new EpisodeData(30, new[] { 0f }, new[] { 0 }) },
            };

        [Fact]
        public async Task AgentsCheckpointsAndLevelsAreReadBackByANewDatabase()
        {
            var db = Open();
            var inserted = new List<CheckpointData>();
            // Only inserts are recorded, so the checkpoint saved through UpdateAgentModel must
            // also raise an Insert for the list to read 100, 200.
            db.Checkpoints.TableModified += (cp, type) => { if (type == ModificationType.Insert) inserted.Add(cp); };
            var agent = new AgentData { Id = 3, SensorConfigs = DefaultAnimoSensorConfigs.GetDefaultSensorConfigs(3) };
            agent.CurrentRewards.Add(new RewardFunction { RewardAmount = RewardAmounts.Plus10 });
            db.Agents.Update(agent);
            // The agent is saved before and after the compass options at index 1 are edited, so
            // the reread values prove the second update replaced the first.
            agent.GetCompassSensorConfig(1)[SensorConfig.CompassTypeIdOption] = (int)TypeIds.CharacterSensor;
            agent.GetCompassSensorConfig(1)[SensorConfig.CompassVariantIdOption] = 5;
            agent.GetCompassSensorConfig(1)[SensorConfig.IgnoreCompassVariantIdOption] = false;
            db.Agents.Update(agent);
            db.Checkpoints.Update(Checkpoint(3, 100, "s1", 1));
            // Stores the checkpoint together with the model bytes. The reread agent then selects
            // timestamp 200, and LoadRawModel returns the second array {7, 8}.
            await db.UpdateAgentModel(Checkpoint(3, 200, "s1", 3), new byte[] { 1 }, new byte[] { 7, 8 });
            var grid = VoxelGrid.CreateFlat((4, 4), 1);
            grid.PlaceOnImmediate<CrystalObject>((1, 2));
            var level = new LevelData { Id = "cloud0", SavedGrid = grid, ObjectWiggle = new Wiggle(0.5f, 2) };
            level.EndConditions.StepLimit = 100;
            // Two required objects are added here, but the reread level is asserted to list
            // Crystal only.
            level.EndConditions.RequiredObjects.Add(TypeIds.Crystal);
            level.EndConditions.RequiredObjects.Add(TypeIds.Dog);
            db.Levels.Update(level);

            Assert.Equal(new long[] { 100, 200 }, inserted.Select(it => it.Timestamp));
            var reread = Open();
            var readAgent = reread.Agents.Get(3);
            Assert.Equal(200, readAgent.SelectedCheckpointTimestamp);
            // A Plus10 reward amount reads back as a Scale of 10.
            Assert.Equal(10f, Assert.Single(readAgent.CurrentRewards).Scale);
            Assert.Equal(new CheckpointId(3, 200), readAgent.SelectedCheckpointId);
            Assert.True(readAgent.GetCompassSensorConfig(1).TryGetIntOption(SensorConfig.CompassVariantIdOption, out var variant));
            Assert.True(readAgent.GetCompassSensorConfig(1).TryGetBoolOption(SensorConfig.IgnoreCompassVariantIdOption, out var ignore, true));
            Assert.Equal((5, false), (variant, ignore));
            Assert.Equal(agent.ConstructSensors().Select(it => it.SensorSpec), readAgent.ConstructSensors().Select(it => it.SensorSpec));
            Assert.Equal(new byte[] { 7, 8 }, reread.LoadRawModel(3));
            var checkpoints = new List<CheckpointData>();
            // Both s1 checkpoints are counted and listed with the 200 checkpoint at index 1, which
            // has 3 occurrences.
            Assert.Equal(2, reread.Checkpoints.GetAgentCheckpointsForSession(3, "s1", checkpoints));
            Assert.Equal(3, checkpoints[1].OccurrencesByIndex[0]);
            Assert.Equal(1.5f, checkpoints[1].MeanOccurrencesByIndex(0));
            Assert.Equal(3f, checkpoints[1].GetMeanReward(CheckpointData.MeanTypes.Positive));
            var readLevel = reread.Levels.Get("cloud0");
            Assert.Equal(new[] { TypeIds.Crystal }, readLevel.EndConditions.RequiredObjects);
            Assert.Equal((0.5f, 2), (readLevel.ObjectWiggle.Chance, readLevel.ObjectWiggle.Amount));
            Assert.Equal(grid.ToJson(), readLevel.SavedGrid.ToJson());
        }

        [Fact]
        public void PruningNormalisesAgentsAndDeletingAndClearingEmptyTheFolder()
        {
            var db = Open();
            db.Agents.Update(new AgentData { Id = 4 });
            db.Checkpoints.Update(Checkpoint(4, 100, "s", 1));
            db.Agents.Update(new AgentData { Id = 5 });
            var agentFile = db.Paths.GetAgentDataFilePath(5);
            // Rewrites agent 5's file on disk with CurrentRewards null, which Validate followed by
            // Update turns back into an empty list.
            File.WriteAllText(agentFile, File.ReadAllText(agentFile).Replace("\"CurrentRewards\":[]", "\"CurrentRewards\":null"));

            var reread = Open();
            foreach (var agent in reread.Agents)
            {
                reread.Agents.Validate(agent);
                reread.Agents.Update(agent);
            }
            Assert.Contains("\"CurrentRewards\":[]", File.ReadAllText(agentFile));
            // Deleting agent 4 removes its directory and its checkpoints, and a fresh Open lists
            // only agent 5.
            reread.Agents.Delete(4);
            Assert.False(Directory.Exists(reread.Paths.GetAgentDirectory(4)));
            Assert.Null(reread.Checkpoints.Get(4, 100));
            Assert.Equal(new[] { 5 }, Open().Agents.Select(it => it.Id));

            reread.Checkpoints.Update(Checkpoint(5, 100, "s", 1));
            // Clear empties the checkpoints and agents in memory and the agents directory on disk,
            // so a new Open also finds no agents.
            reread.Clear();
            Assert.Equal(0, reread.Checkpoints.GetAgentSessions(5, null));
            Assert.Empty(reread.Agents);
            Assert.Empty(Directory.EnumerateFileSystemEntries(reread.Paths.AgentsDirectory));
            Assert.Empty(Open().Agents);
        }

        [Fact]
        public async Task SavedBrainsDeletesAndPartialFoldersAreHandledOnce()
        {
            var db = Open();
            db.Agents.Update(new AgentData { Id = 6 });
            // Two models for session s1 are stored, each followed by SaveHistoricModelIfNecessary,
            // and the saved-brains file ends with the later bytes {3}.
            await db.UpdateAgentModel(Checkpoint(6, 100, "s1", 1), new byte[] { 1 }, new byte[] { 2 });
            db.SaveHistoricModelIfNecessary(6);
            await db.UpdateAgentModel(Checkpoint(6, 200, "s1", 2), new byte[] { 1 }, new byte[] { 3 });
            db.SaveHistoricModelIfNecessary(6);
            var saved = Path.Combine(db.Paths.GetSessionSavedBrainsDirectory(6, "s1"), AnimoFilePaths.ModelFileName);
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(saved));
            Assert.Equal(0, db.Checkpoints.GetAgentRewardsForSession(null, 6, null));

            var deletes = 0;
            // Only Delete notifications are counted, so deleting one checkpoint must raise exactly
            // one.
            db.Checkpoints.TableModified += (_, type) => deletes += type == ModificationType.Delete ? 1 : 0;
            db.Checkpoints.Delete(new CheckpointId(6, 100));
            Assert.Equal(1, deletes);

            // The selected checkpoint's history file is gone, and agent 7's folder has no data file.
            File.Delete(db.Paths.GetCheckpointDataPath(6, 200));
            Directory.CreateDirectory(db.Paths.GetAgentCheckpointsDirectory(7));
            // Opening over both damaged states still loads agent 6 and lists no agent 7. Saving a
            // historic model with the selected checkpoint file gone must then return without an
            // exception.
            var reread = Open();
            Assert.Equal(new[] { 6 }, reread.Agents.Select(it => it.Id));
            reread.SaveHistoricModelIfNecessary(6);
        }
    }
}
