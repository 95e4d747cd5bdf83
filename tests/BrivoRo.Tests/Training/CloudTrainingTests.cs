using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using UnityEngine;
using Xunit;

namespace BrivoRo.Tests.Training
{
    /// <summary>Job 7: a cloud trains its Animo through the trainer, then acts from the imported model.</summary>
    public class CloudTrainingTests
    {
        [Fact]
        public void PlayTrainsTheAnimoWhichThenActsFromItsModelAndStopEndsTheSession()
        {
            GameFixture.StartGame();
            const int animoId = 2;
            var db = AnimoSystem.Database;
            var grid = VoxelGrid.CreateFlat(new Vec2Int(6, 6));
            grid.PlaceOnImmediate(new CharacterObject(animoId, 2), new Vec2Int(1, 1));
            grid.PlaceOnImmediate<CrystalObject>(new Vec2Int(4, 4));
            db.Levels.Update(new LevelData { Id = "Cloud_0", SavedGrid = grid, EndConditions = new EndConditions { StepLimit = 10 } });
            var cloud = TrainingScene.MakeCloud(0);
            Assert.NotNull(cloud.Level.Controller.GetCharacterBehaviour(animoId));
            var before = db.Agents.Get(animoId).SelectedCheckpointTimestamp;

            // Training starts while the cloud plays without training.
            cloud.PlayWithoutTraining();
            GameFixture.RunFrames(2, cloud.Level.StepDelay);
            cloud.Play();
            var manager = TrainingSessionManager.Instance;
            Assert.NotNull(manager.GetSessionOnCloud(0));
            GameFixture.RunUntil(() => manager.GetSessionOnCloud(0)?.State == TrainingSession.States.Training, seconds: 20);
            GameFixture.RunFrames(2); // Update ends the play without training that Play paused, then plays for the session
            Assert.True(cloud.Level.IsPlaying);
            // Play reset the cloud to its saved grid; the new Animo's random steps stay on the small cloud.
            cloud.Level.Controller.GetCharacterBehaviour(animoId).WillOverrideActionToPreventDeath = true;
            GameFixture.RunUntil(() => AnimoSystem.ModelManager.GetAgentModel(animoId) != null, seconds: 20);
            Assert.True(db.Agents.Get(animoId).SelectedCheckpointTimestamp > before);

            // Until now steps picked random actions; the next step's action comes from the model.
            var agent = cloud.Level.Controller.GetCharacterBehaviour(animoId).AnimoAgent;
            GameFixture.RunUntil(() => agent.ActionBuffer.DiscreteActions != null, 0.25f, 10);
            Assert.Equal(agent.CharacterAction, cloud.Level.Grid.GetCharacter(animoId).NextAction);

            cloud.Stop();
            GameFixture.RunUntil(() => manager.GetSessionOnCloud(0) == null, seconds: 10);
            GameFixture.RunFrames(1);
            Assert.False(cloud.Level.IsPlaying);
        }
    }
}
