/*
 * Runs agent inference against a live game and a real character. The first test writes a bias-only
 * policy for the character's id, selects it and checks that the chosen action follows both the
 * bias and the masks the agent derives from the character's surroundings. The second test loads a
 * level with a character one cell from the grid's edge and checks that the fall guard turns a
 * forward walk into an idle turn, so the character stays on the grid.
 */
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.MicroMLAgents.Inference;
using Training;
using Xunit;

namespace BrivoRo.Tests.Training
{
    public class AnimoAgentTests
    {
        [Fact]
        public void ModelPicksTheBestUnmaskedActionForTheCharacter()
        {
            GameFixture.StartGame();
            var grid = VoxelGrid.CreateFlat(new Vec2Int(5, 5));
            // The constructor's first argument, 5, is the id the database and model manager are
            // queried with below.
            var character = new CharacterObject(5, 0);
            grid.PlaceOnImmediate(character, new Vec2Int(2, 2));

            // A character seen for the first time gets default sensors stored for its id.
            var agent = new AnimoAgent(character);
            var db = AnimoSystem.Database;
            Assert.NotEmpty(db.Agents.Get(5).SensorConfigs);

            var specs = agent.SensorObservationSpecs;
            var count = agent.ActionSpec.SumOfDiscreteBranchSizes;
            var bias = new float[count];
            bias[(int)CharacterObject.Actions.DropItem] = 3;
            bias[(int)CharacterObject.Actions.GrabItem] = 2;
            bias[(int)CharacterObject.Actions.Left] = 1;
            PolicyModelWriter.Write(db.Paths.GetAgentModelFilePath(5), specs, agent.ActionSpec,
                specs.Select(it => new float[it.Size * count]).ToArray(), bias);
            var data = db.Agents.Get(5);
            // The timestamp only needs to be nonzero for the manager to load the model file
            // written above.
            data.SelectedCheckpointTimestamp = 1700000000;
            db.Agents.Update(data);
            var model = AnimoSystem.ModelManager.GetAgentModel(5);

            // Empty-handed with nothing in reach: grab and drop are masked.
            model.Decide(agent);
            // DropItem and GrabItem are both masked, so Left, with bias 1, is the best remaining
            // action.
            Assert.Equal(CharacterObject.Actions.Left, agent.CharacterAction);
            Assert.True(agent.DiscreteActionMasks[(int)CharacterObject.Actions.GrabItem]);

            grid.PlaceOnImmediate<CrystalObject>(character.Transform.FrontCell);
            model.Decide(agent);
            // With a crystal in the cell ahead, GrabItem is no longer masked. Its bias of 2 now
            // wins over Left, while DropItem stays masked because the hands are still empty.
            Assert.Equal(CharacterObject.Actions.GrabItem, agent.CharacterAction);
        }

        /// <summary>The fall guard holds back the agent's forward walk (Up) where the cell ahead is the void.</summary>
        [Fact]
        public void FallGuardHoldsBackTheAgentsWalkOffTheEdge()
        {
            GameFixture.StartGame();
            var grid = VoxelGrid.CreateFlat(new Vec2Int(3, 3));
            // On a three-by-three grid, cell (1, 2) is on the last row, so walking forward from it
            // leaves the grid.
            grid.PlaceOnImmediate(new CharacterObject(2, 2), new GridTransform(grid.GetSurfacePosition(new Vec2Int(1, 2)), Directions.Forward));
            AnimoSystem.Database.Levels.Update(new LevelData { Id = "Cloud_0", SavedGrid = grid });
            // The saved level's id ends in 0, matching the index passed to MakeCloud.
            var cloud = TrainingScene.MakeCloud(0);
            var animo = cloud.Level.Controller.GetCharacterBehaviour(2);
            animo.WillOverrideActionToPreventDeath = true;
            cloud.PlayWithoutTraining();
            animo.Character.NextAction = CharacterObject.Actions.Up;
            GameFixture.RunFrames(1, cloud.Level.StepDelay);
            Assert.Equal(CharacterObject.Actions.IdleTurn, animo.Character.ActionTaken);
            // The Up request is replaced by IdleTurn, and the character is still on the grid after
            // the frame.
            Assert.True(animo.Character.IsOnGrid);
        }
    }
}
