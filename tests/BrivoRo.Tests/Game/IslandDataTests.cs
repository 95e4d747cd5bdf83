/*
 * Starts the game, loads the main scene, and visits the tutorial island, the main island and every
 * quest island in turn. On each island it waits for three level steps, then checks the island
 * asset, the quest behaviours, their markers, and that no exceptions were caught. It finally
 * requires every concrete QuestAsset type to be used by some quest island.
 */
using System.Linq;
using BrivoRo.Tests.Jobs;
using Xunit;

namespace BrivoRo.Tests.Game
{
    /// <summary>Issue 13: the game data in Resources makes every island's level, which opens and steps with its quests (one of every kind).</summary>
    public class IslandDataTests
    {
        [Fact]
        public void EveryIslandOpensAndStepsWithItsQuestsInitialized()
        {
            GameFixture.StartGame();
            var library = AnimoSystem.Library;
            var manager = MainScene.Load();
            Assert.Same(library.TutorialIsland, manager.Overworld.CurrentIslandAsset);

            // Distinct skips an island listed twice, and the starting island is already open, so
            // only the others are entered.
            foreach (var island in new[] { library.TutorialIsland, library.MainIsland }.Concat(library.QuestIslands).Distinct())
            {
                if (manager.Overworld.CurrentIslandAsset != island)
                {
                    manager.OpenOverworld(island);
                    manager.Anim_OnOverworldEnter();
                }
                var level = manager.Level;
                // The target is taken from the step count on arrival, so every island must run
                // three steps of its own.
                var steps = level.StepCount + 3;
                GameFixture.RunUntil(() => level.StepCount >= steps, level.StepDelay / 2, 20);

                var islandController = manager.Overworld.IslandController;
                Assert.Same(island, islandController.IslandAsset);
                // Only quest islands get behaviours, one per quest asset that tests true under
                // Unity's object truthiness, so null or destroyed assets are not counted.
                Assert.Equal(island.IslandType == IslandTypes.QuestIsland ? island.QuestAssets.Count(q => q) : 0, islandController.QuestBehaviours.Count);
                Assert.All(islandController.QuestBehaviours, quest =>
                {
                    Assert.Same(level, quest.Level);
                    Assert.Equal(quest.MarkerCount, quest.Markers.Count(m => m));
                });
                Assert.Empty(GameFixture.Exceptions);
            }
            // Every concrete QuestAsset subclass in that assembly must appear on at least one
            // quest island.
            var questTypes = library.QuestIslands.SelectMany(i => i.QuestAssets).Select(q => q.GetType()).ToHashSet();
            Assert.All(typeof(QuestAsset).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(QuestAsset)) && !t.IsAbstract), t => Assert.Contains(t, questTypes));
        }
    }
}
