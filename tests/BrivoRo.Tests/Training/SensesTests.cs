/*
 * Checks that a compass target chosen in the Nature tab flows through to the model's input. A
 * hand-built policy links only compass 0's input to the Right action and gives Left a bias, so the
 * chosen action shows whether compass 0 senses anything; a second character is placed on the grid
 * as the target the new setting should find.
 */
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors.Vector;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Unity.UI;
using BrivoRo.MicroMLAgents.Inference;
using Training;
using Xunit;

namespace BrivoRo.Tests.Training
{
    /// <summary>Job 9: a compass target picked in the nature panel reaches the agent's sensors and the model's input.</summary>
    public class SensesTests
    {
        [Fact]
        public void CompassPickedInTheNaturePanelIsStoredAndSensedByTheModel()
        {
            GameFixture.StartGame();
            var grid = VoxelGrid.CreateFlat(new Vec2Int(5, 5));
            var character = new CharacterObject(1, 1);
            grid.PlaceOnImmediate(character, new Vec2Int(2, 2));
            grid.PlaceOnImmediate(new CharacterObject(3, 3), new Vec2Int(2, 4));
            var agent = new AnimoAgent(character);
            var db = AnimoSystem.Database;

            // Right wins only while compass 0 sees its target (the default target, a crystal, is absent).
            var count = agent.ActionSpec.SumOfDiscreteBranchSizes;
            var specs = agent.SensorObservationSpecs;
            var weights = specs.Select(it => new float[it.Size * count]).ToArray();
            // Index of compass 0 within the agent's sensors, which is also its position in the
            // weights array.
            var compass = agent.Sensors.ToList().FindIndex(it => it is CompassSensor c && c.GetCompassParameters().compassId == 0);
            // The only non-zero weight: Right can beat Left's bias of 1 only through compass 0's
            // input.
            weights[compass][(int)CharacterObject.Actions.Right] = 5;
            var bias = new float[count];
            bias[(int)CharacterObject.Actions.Left] = 1;
            PolicyModelWriter.Write(db.Paths.GetAgentModelFilePath(1), specs, agent.ActionSpec, weights, bias);
            var data = db.Agents.Get(1);
            data.SelectedCheckpointTimestamp = 1;
            db.Agents.Update(data);
            var model = AnimoSystem.ModelManager.GetAgentModel(1);
            model.Decide(agent);
            Assert.Equal(CharacterObject.Actions.Left, agent.CharacterAction);

            // Compass 0 in the intro Animo's Nature tab: click, then "Any Animo" (after the unlocked characters) in the pop-up.
            var ui = TrainingScene.OpenCharacterPanel(CharacterPanelTabs.Nature);
            var buttons = ui.CharacterPanel.NaturePanel.AffinityButtons;
            Assert.Equal(new[] { 0, 1 }, buttons.Select(b => b.CompassIndex));
            buttons[0].Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            // The pop-up lists the unlocked character variants first, so index Count is the entry
            // right after them.
            ui.SelectorPopUp.Buttons[ui.UnlockedCharacterVariants.Count].Button.onClick.Invoke();
            var config = db.Agents.Get(1).GetCompassSensorConfig(0);
            // Defaults of -1 and false make a missing option fail the assertions below.
            config.TryGetIntOption("CompassTypeId", out var typeId, -1);
            config.TryGetBoolOption("IgnoreCompassVariantId", out var ignoreVariant, false);
            Assert.Equal(TypeIds.CharacterSensor, (TypeIds)typeId);
            Assert.True(ignoreVariant);

            // Update makes the live sensor take up the stored config before the model runs again.
            agent.Update();
            Assert.Equal(TypeIds.CharacterSensor, ((CompassSensor)agent.Sensors[compass]).GetCompassParameters().typeId);
            model.Decide(agent);
            // Compass 0 now points at the other character, and its input through weight 5
            // outweighs Left's bias.
            Assert.Equal(CharacterObject.Actions.Right, agent.CharacterAction);
        }
    }
}
