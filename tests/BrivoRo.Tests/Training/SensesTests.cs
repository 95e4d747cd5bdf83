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
using UnityEngine;
using UnityEngine.UI;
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
            var character = new CharacterObject(2, 2);
            grid.PlaceOnImmediate(character, new Vec2Int(2, 2));
            grid.PlaceOnImmediate(new CharacterObject(3, 3), new Vec2Int(2, 4));
            var agent = new AnimoAgent(character);
            var db = AnimoSystem.Database;

            // Right wins only while compass 0 sees its target (the default target, a crystal, is absent).
            var count = agent.ActionSpec.SumOfDiscreteBranchSizes;
            var specs = agent.SensorObservationSpecs;
            var weights = specs.Select(it => new float[it.Size * count]).ToArray();
            var compass = agent.Sensors.ToList().FindIndex(it => it is CompassSensor c && c.GetCompassParameters().compassId == 0);
            weights[compass][(int)CharacterObject.Actions.Right] = 5;
            var bias = new float[count];
            bias[(int)CharacterObject.Actions.Left] = 1;
            PolicyModelWriter.Write(db.Paths.GetAgentModelFilePath(2), specs, agent.ActionSpec, weights, bias);
            var data = db.Agents.Get(2);
            data.SelectedCheckpointTimestamp = 1;
            db.Agents.Update(data);
            var model = AnimoSystem.ModelManager.GetAgentModel(2);
            model.Decide(agent);
            Assert.Equal(CharacterObject.Actions.Left, agent.CharacterAction);

            var ui = TrainingScene.MakeUi(2);
            ui.UnlockedCharacterVariants.AddRange(new[] { 1, 2, 3 });
            ui.UnlockedItemIds.Add(TypeIds.Crystal);
            var nature = TrainingScene.Element<NaturePanel>(ui, false);
            var buttons = new List<CompassButton>();
            for (var i = 0; i < 2; i++)
            {
                var button = TrainingScene.Element<CompassButton>(ui, false);
                (button.IconImage, button.Animator) = (button.gameObject.AddComponent<Image>(), button.gameObject.AddComponent<Animator>());
                button.gameObject.SetActive(true);
                buttons.Add(button);
            }
            (nature.AffinityButtons, nature.Animator) = (buttons, nature.gameObject.AddComponent<Animator>());
            nature.gameObject.SetActive(true);
            GameFixture.RunFrames(1);
            Assert.Equal(0, buttons[0].CompassIndex);
            Assert.Equal(1, buttons[1].CompassIndex);

            // Compass 0: click, then "Any Animo" (after the three characters) in the pop-up.
            buttons[0].Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            ui.SelectorPopUp.Buttons[3].Button.onClick.Invoke();
            var config = db.Agents.Get(2).GetCompassSensorConfig(0);
            config.TryGetIntOption("CompassTypeId", out var typeId, -1);
            config.TryGetBoolOption("IgnoreCompassVariantId", out var ignoreVariant, false);
            Assert.Equal(TypeIds.CharacterSensor, (TypeIds)typeId);
            Assert.True(ignoreVariant);

            agent.Update();
            Assert.Equal(TypeIds.CharacterSensor, ((CompassSensor)agent.Sensors[compass]).GetCompassParameters().typeId);
            model.Decide(agent);
            Assert.Equal(CharacterObject.Actions.Right, agent.CharacterAction);
        }
    }
}
