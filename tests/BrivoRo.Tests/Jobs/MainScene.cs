using BrivoRo.Animo.Objects.Character;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>The main scene as the start (example/) builds it; the game must have started (GameFixture.StartGame).</summary>
    internal static class MainScene
    {
        /// <param name="afterTutorial">Marks the tutorial done first, so the scene opens on the main island.</param>
        public static LevelManager Load(bool afterTutorial = false)
        {
            if (afterTutorial)
            {
                CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            }
            Example.LoadingScene.Audio(); // the loading scene's AudioManager, which play keeps into the main scene
            return Example.MainScene.Load();
        }

        /// <summary>Moves the island's Animo to its centre: the island gives it a random cell, the pond's deep water among them,
        /// where it could not act.</summary>
        public static void MoveToCentre(CharacterObject animo)
        {
            var grid = animo.Grid;
            grid.RemoveFromGridImmediate(animo);
            Assert.True(animo.TryAddToGridImmediate(grid, grid.CentreCell, true));
        }
    }
}
