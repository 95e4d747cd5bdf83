/*
 * Starts the game and clears the recorded analytics events, locking the list while it is cleared.
 * It then checks three reports: the mouse-movement toggles after an idle spell and a move, a
 * checkpointAdded event whose reward means come from its episodes, and a plain
 * trainingSettingsOpened event.
 */
using System.Linq;
using BrivoRo.Animo.Data;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Job 18: reports built by Analytics through AnalyticsManager reach the analytics service.</summary>
    public class AnalyticsTests
    {
        [Fact]
        public void IdleMouseAndNewCheckpointsAreRecordedWithTheirParameters()
        {
            GameFixture.StartGame();
            var recorded = AnalyticsService.RecordedEvents;
            lock (recorded) recorded.Clear();

            Mouse.current.position.SetValue(Vector2.zero);
            Example.LoadingScene.Load();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Main"); // idle time on an island counts too
            // Thirty one-second frames without movement record nothing. Thirty-five more pass the
            // idle limit and record the disable, and the move then adds the enable, giving false
            // followed by true.
            GameFixture.RunFrames(30, 1f);
            Assert.Empty(recorded);
            GameFixture.RunFrames(35, 1f);
            Mouse.current.position.SetValue(new Vector2(40, 0));
            GameFixture.RunFrames(2);
            var mouse = recorded.Where(e => e.Name == "mouseMovement").Select(e => e.Parameters["enabled"]).ToArray();
            Assert.Equal(new object[] { false, true }, mouse);

            AnimoSystem.Database.Agents.Update(new AgentData { Id = 2 });
            // Traced means: positive rewards 2 and 4 average 3, negative rewards -1 and -3 average
            // -2, and the episode sums (2-1=1 and 4-3=1) average 1. The timestamp is reported as a
            // string.
            AnimoSystem.Database.Checkpoints.Update(new CheckpointData(2, 1700000000, "s1")
            {
                Episodes = new[] { new EpisodeData(10, new[] { 2f, -1f }, new[] { 2, 1 }), new EpisodeData(10, new[] { 4f, -3f }, new[] { 4, 3 }) },
            });
            var checkpoint = Assert.Single(recorded, e => e.Name == "checkpointAdded").Parameters;
            Assert.Equal(2, checkpoint["characterIndex"]);
            Assert.Equal("1700000000", checkpoint["checkpointTimestamp"]);
            Assert.Equal(3f, checkpoint["meanPositiveReward"]);
            Assert.Equal(-2f, checkpoint["meanNegativeReward"]);
            Assert.Equal(1f, checkpoint["meanReward"]);

            Analytics.TrainingSettingsOpened();
            Assert.Single(recorded, e => e.Name == "trainingSettingsOpened");
        }
    }
}
