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
            return Example.MainScene.Load();
        }
    }
}
