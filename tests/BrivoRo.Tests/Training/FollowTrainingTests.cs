/*
 * Drives agent 1 through follow-training end to end: a zero-weight policy file shaped to the
 * agent's sensors and actions is imported as successive checkpoints of one session, the Progress
 * tab graph is checked against them and redraws when another arrives, and the reset-brain button
 * is confirmed first while a session is being created and then with none. A restart that keeps
 * saved data shows the reset was persisted.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Unity.UI;
using BrivoRo.MicroMLAgents.Inference;
using Training;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BrivoRo.Tests.Training
{
    /// <summary>Job 8: the graph draws a session's checkpoints; the selected checkpoint's model runs; a brain reset clears it.</summary>
    public class FollowTrainingTests
    {
        [Fact]
        public void GraphShowsTheSessionRewardsAndResetBrainDeletesTheModel()
        {
            GameFixture.StartGame();
            var db = AnimoSystem.Database;
            var rewards = new List<RewardFunction> { new RewardFunction { RewardAmount = RewardAmounts.Plus10 } };
            var agent = db.Agents.Update(new AgentData { Id = 1, SensorConfigs = DefaultAnimoSensorConfigs.GetDefaultSensorConfigs(1), CurrentRewards = rewards });
            // Moves compass 0 off its default target so the last assertion can show that a reset
            // restores the default sensor configs.
            agent.GetCompassSensorConfig(0)["CompassTypeId"] = 0;
            db.Agents.Update(agent);
            var modelPath = Path.Combine(GameFixture.DataPath, "policy.onnx");
            var specs = agent.ConstructSensors().Select(it => it.SensorSpec.ToObservationSpec()).ToArray();
            var actions = new AnimoAgent(new BrivoRo.Animo.Objects.Character.CharacterObject(1, 1)).ActionSpec;
            // Zero weights sized observation size times summed branch sizes, and a zero bias per
            // action: the file only has to match the agent's shapes.
            PolicyModelWriter.Write(modelPath, specs, actions, specs.Select(it => new float[it.Size * actions.SumOfDiscreteBranchSizes]).ToArray(),
                new float[actions.SumOfDiscreteBranchSizes]);
            for (var i = 1; i <= 3; i++)
            {
                // Timestamps run 1,000,000, 2,000,000 and 3,000,000 with episode values 10, 20 and
                // 30, all in session-1.
                var checkpoint = new CheckpointData(1, i * 1_000_000L, "session-1")
                    { RewardFunctions = rewards, Episodes = new[] { new EpisodeData(10, new[] { i * 10f }, new[] { i }) } };
                var imported = db.UpdateAgentModel(checkpoint, new byte[] { 1 }, File.ReadAllBytes(modelPath));
                // Each import is awaited, bounded at five seconds, before the next starts.
                GameFixture.RunUntil(() => imported.IsCompleted, seconds: 5);
            }
            Assert.Equal(3_000_000L, db.Agents.Get(1).SelectedCheckpointTimestamp);
            Assert.NotNull(AnimoSystem.ModelManager.GetAgentModel(1));

            // The intro Animo's Progress tab lists the past session with its graph, and stays open.
            var ui = TrainingScene.OpenCharacterPanel(CharacterPanelTabs.Progress);
            var progress = ui.CharacterPanel.ProgressPanel;
            Assert.True(progress.IsShowing);
            var graph = progress.SessionPanelContainer.GetComponentInChildren<AnimoSessionPanel>().TrainingGraph;
            // Ten columns (the zero checkpoint and three more, padded), one row per reward plus the total.
            Assert.Equal((10, 2), (graph.GraphData.width, graph.GraphData.height));
            // Matches the largest episode value, 3 * 10 from the third checkpoint.
            Assert.Equal(30f, graph.MaxY);
            Assert.Equal(0f, graph.ZeroLinePosition);
            // Kept to test later; a destroyed Unity object compares as false.
            var drawn = graph.GraphData;
            var fourth = db.UpdateAgentModel(new CheckpointData(1, 4_000_000L, "session-1") { RewardFunctions = rewards, Episodes = new[] { new EpisodeData(10, new[] { 40f }, new[] { 4 }) } },
                new byte[] { 1 }, File.ReadAllBytes(modelPath));
            GameFixture.RunUntil(() => fourth.IsCompleted, seconds: 5);
            GameFixture.RunFrames(1);
            Assert.False(drawn); // the graph redrawn for the new checkpoint releases its old texture
            Assert.True(graph.GraphData);

            var reset = progress.GetComponentInChildren<ResetBrainButton>();
            // Training starts while the confirmation is open: confirming it then deletes nothing.
            reset.Button.onClick.Invoke();
            var grid = VoxelGrid.CreateFlat(new Vec2Int(4, 4));
            grid.PlaceOnImmediate(new CharacterObject(1, 1), new Vec2Int(1, 1));
            // A session for the same agent on cloud 0 is being created when the reset is
            // confirmed.
            var created = TrainingSessionManager.Instance.CreateSession(new LevelData { Id = "Cloud_0", SavedGrid = grid }, 0);
            reset.YesSureButton.onClick.Invoke();
            Assert.True(File.Exists(db.Paths.GetAgentModelFilePath(1)));
            TrainingSessionManager.Instance.GetSessionOnCloud(0).Stop();
            // Cloud 0 must be freed before the real reset, since a pending session blocked the
            // first one.
            GameFixture.RunUntil(() => created.IsCompleted && TrainingSessionManager.Instance.GetSessionOnCloud(0) == null, seconds: 10);

            reset.Button.onClick.Invoke();
            Assert.True(reset.AreYouSureObject.activeSelf);
            reset.YesSureButton.onClick.Invoke();
            GameFixture.RunFrames(1);
            Assert.True(reset.ResettingButton.gameObject.activeSelf);
            Assert.False(File.Exists(db.Paths.GetAgentModelFilePath(1)));
            Assert.Null(AnimoSystem.ModelManager.GetAgentModel(1));
            var sessions = new List<string>();
            // GetAgentSessions fills the passed list, so an empty list means every session of
            // agent 1 was removed.
            db.Checkpoints.GetAgentSessions(1, sessions);
            Assert.Empty(sessions);
            Application.Quit();

            // Restarts without clearing data, so what follows reads the state the reset saved.
            GameFixture.StartGame(clearData: false);
            Assert.Empty(GameFixture.Exceptions);
            Assert.Equal(0, AnimoSystem.Database.Agents.Get(1).SelectedCheckpointTimestamp);
            // Comparing serialized JSON checks that the compass change made at the start was
            // replaced by the defaults.
            Assert.Equal(AnimoSerializer.ToJson(DefaultAnimoSensorConfigs.GetDefaultSensorConfigs(1)), AnimoSerializer.ToJson(AnimoSystem.Database.Agents.Get(1).SensorConfigs));
        }
    }
}
