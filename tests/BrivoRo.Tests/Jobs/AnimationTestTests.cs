/*
 * Builds an animation test in code: a flat 4×4 grid with character 2 at (0,0), three instructions
 * and a duration of 3. It wraps the test in an AnimationPreview island that the overworld then
 * opens. Stepping the level one StepDelay at a time shows the character carry out the
 * instructions, take a blank step, and return to its start cell.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;
using Xunit;
using Actions = BrivoRo.Animo.Objects.Character.CharacterObject.Actions;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Job 21: an animation test's grid (JSON) played through Overworld for its turns with its instructions, then looped.</summary>
    public class AnimationTestTests
    {
        [Fact]
        public void PreviewIslandPlaysTheInstructionsAndLoopsAfterItsDuration()
        {
            GameFixture.StartGame();
            var manager = MainScene.Load(true);

            var source = VoxelGrid.CreateFlat(new Vec2Int(4, 4), 1);
            source.PlaceOnImmediate(new CharacterObject(2, 0), new Vec2Int(0, 0));
            var test = ScriptableObject.CreateInstance<AnimationTest>();
            // The grid goes through JSON twice: into the test's TextAsset, and from there into the
            // island's JsonGridData.
            test.GridData = new TextAsset(source.ToJson());
            test.Duration = 3;
            test.AnimoTests.Add(new CharacterTestInstruction { Id = 2, Commands = { Actions.MoveForward, Actions.TurnRight, Actions.MoveForward } });

            var island = ScriptableObject.CreateInstance<IslandAsset>();
            island.name = island.SaveId = "AnimationPreview";
            island.IslandType = IslandTypes.AnimationPreview;
            island.JsonGridData = ScriptableObject.CreateInstance<JsonGridData>();
            island.JsonGridData.Json = test.GridData.text;
            island.AnimationTest = new AnimationTestData { Duration = test.Duration, AnimoTests = test.AnimoTests };
            // The environment object is inactive when its controller and Animator are added, so
            // Unity runs no Awake on them while it stays that way.
            var environment = new GameObject("PreviewEnvironment");
            environment.SetActive(false);
            island.EnvironmentPrefab = environment.AddComponent<IslandController>();
            island.EnvironmentPrefab.Animator = environment.AddComponent<Animator>();

            manager.OpenOverworld(island);
            manager.Anim_OnOverworldEnter();
            var level = manager.Level;
            Assert.Equal(LevelTypes.AnimationPreview, level.LevelType);

            var positions = new Vec2Int[5];
            var actions = new Actions[5];
            for (var i = 0; i < positions.Length; i++)
            {
                // Each frame advances by exactly one StepDelay, so each sample sees exactly one
                // step.
                GameFixture.RunFrames(1, level.StepDelay);
                positions[i] = level.Grid.GetCharacter(2).Cell;
                actions[i] = level.Grid.GetCharacter(2).ActionTaken;
            }
            Assert.Equal(new[] { Actions.MoveForward, Actions.TurnRight, Actions.MoveForward, Actions.Blank }, actions[..4]);
            // Traced positions: the move forward goes from (0,0) to (0,1), the right turn stays
            // put, the next move goes to (1,1), and the blank step stays there. The fifth sample
            // is back at (0,0) and StepCount reads -1, which shows the preview restarted.
            Assert.Equal(new[] { new Vec2Int(0, 1), new Vec2Int(0, 1), new Vec2Int(1, 1), new Vec2Int(1, 1), new Vec2Int(0, 0) }, positions);
            Assert.Equal(-1, level.StepCount);
        }
    }
}
