/*
 * Runs a real training session for agent 7 on cloud 0 and follows it through its lifecycle:
 * creation, rejection of duplicate sessions, checkpoints reaching the database and model manager,
 * and stop freeing the slot. It ends by creating and stopping two sessions back to back on one
 * cloud and checks that neither leaves an exception behind.
 */
using System;
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using Xunit;

namespace BrivoRo.Tests.Training
{
    /// <summary>Sessions run the trainer stand-in (Scripts/train.sh beside the tests) as its own process.</summary>
    public class TrainingSessionTests
    {
        [Fact]
        public void CloudSessionCheckpointsReachTheModelManagerAndStopFreesTheCloud()
        {
            GameFixture.StartGame();
            const int animoId = 7;
            var db = AnimoSystem.Database;
            db.Agents.Update(new AgentData { Id = animoId, SensorConfigs = DefaultAnimoSensorConfigs.GetDefaultSensorConfigs(animoId) });
            var grid = VoxelGrid.CreateFlat(new Vec2Int(6, 6));
            grid.PlaceOnImmediate(new CharacterObject(animoId, 0), new Vec2Int(1, 1));
            grid.PlaceOnImmediate<CrystalObject>(new Vec2Int(4, 4));
            var level = new LevelData { Id = "training-test", SavedGrid = grid, EndConditions = new EndConditions { StepLimit = 20 } };

            var manager = TrainingSessionManager.Instance;
            var created = manager.CreateSession(level, 0);
            GameFixture.RunUntil(() => created.IsCompleted, seconds: 20);
            // GetResult rethrows if session creation failed, instead of the test going on with no
            // session.
            created.GetAwaiter().GetResult();
            var session = manager.GetSessionOnCloud(0);
            Assert.Equal(TrainingSession.States.Training, session.State);
            Assert.True(manager.IsAgentTraining(animoId));
            // Cloud 0 is occupied, so a second session there is refused.
            Assert.ThrowsAsync<InvalidOperationException>(() => manager.CreateSession(level, 0)).GetAwaiter().GetResult();
            // Cloud 1 is refused too while agent 7 is already training.
            Assert.ThrowsAsync<InvalidOperationException>(() => manager.CreateSession(level, 1)).GetAwaiter().GetResult();

            // Waits for a checkpoint newer than the session's start to be selected and its model
            // loaded.
            GameFixture.RunUntil(() => db.Agents.Get(animoId).SelectedCheckpointTimestamp > session.Timestamp
                                       && AnimoSystem.ModelManager.GetAgentModel(animoId) != null, seconds: 20);
            var checkpoint = db.Checkpoints.Get(animoId, db.Agents.Get(animoId).SelectedCheckpointTimestamp);
            Assert.Equal(session.Id, checkpoint.TrainingSessionId);
            Assert.NotEmpty(checkpoint.Episodes);

            var stopped = session.Stop();
            // Stop completing is not enough; the cloud slot is freed afterwards, so both are
            // awaited.
            GameFixture.RunUntil(() => stopped.IsCompleted && manager.GetSessionOnCloud(0) == null, seconds: 10);
            Assert.Equal(TrainingSession.States.Stopped, session.State);
            Assert.False(manager.IsAgentTraining(animoId));

            // A stopped session whose slot is not freed yet keeps neither its agent nor the slot from a new session.
            var first = manager.CreateSession(level, 0);
            // The trainer may have started already (its initializer written at once); it is stopped when it has exited.
            var firstStopped = manager.GetSessionOnCloud(0).Stop();
            GameFixture.RunUntil(() => firstStopped.IsCompleted, seconds: 10);
            var second = manager.CreateSession(level, 0);
            manager.GetSessionOnCloud(0).Stop();
            GameFixture.RunUntil(() => first.IsCompleted && second.IsCompleted && manager.GetSessionOnCloud(0) == null, seconds: 10);
            // Rethrows any failure from creating the second session.
            second.GetAwaiter().GetResult();
            GameFixture.RunFrames(1);
            // Exceptions logged during the overlapping create and stop calls would show up here.
            Assert.Empty(GameFixture.Exceptions);
        }
    }
}
