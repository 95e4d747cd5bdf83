/*
 * Starts AnimoSystem through GameFixture from prepared data folders and checks the state it
 * reaches. A start with the trainer uninstalled still builds the defaults and prunes the database.
 * An unparsable save version or level file gives BadDatabase. Installing reaches Complete, and the
 * next start finds the trainer already installed.
 */
using System.IO;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using Xunit;

namespace BrivoRo.Tests.Game
{
    /// <summary>Job 1: the loading scene's AnimoSystem starts the game.</summary>
    public class StartTests
    {
        /// <summary>
        /// The database folder inside the fixture's data path, where the system reads agents and
        /// levels.
        /// </summary>
        private static string DatabasePath => Path.Combine(GameFixture.DataPath, "Database");

        [Fact]
        public void StartReadsAndPrunesTheDatabaseAndMakesTheDefaults()
        {
            GameFixture.Reset(uninstallTrainer: true);
            var paths = new AnimoFilePaths(DatabasePath);
            // Agent 5 is written with CurrentRewards null, so the start must rewrite its file with
            // an empty list.
            Directory.CreateDirectory(paths.GetAgentDirectory(5));
            File.WriteAllText(paths.GetAgentDataFilePath(5), "{\"Id\":5,\"CurrentRewards\":null}");

            // The state is Uninstalled because the trainer was removed, yet every default checked
            // below is still made.
            Assert.Equal(AnimoSystemStates.Uninstalled, GameFixture.StartSystem());

            var library = AnimoSystem.Library;
            Assert.All(library.Characters, c => Assert.Equal(c.AutonimoName, CommonSaveData.GetCharacterName(c.Id)));
            Assert.True(CommonSaveData.IsItemUnlocked(TypeIds.Spark));
            Assert.True(CommonSaveData.IsCharacterUnlocked(library.IntroCharacter.Id));
            Assert.NotNull(AnimoSystem.Database.Levels.Get(library.MainIsland.SaveId));
            Assert.NotNull(AnimoSystem.Database.Levels.Get(library.TutorialIsland.SaveId));
            Assert.Contains("\"CurrentRewards\":[]", File.ReadAllText(paths.GetAgentDataFilePath(5)));
            Assert.NotNull(AnimoSystem.Database.Agents.Get(5));
            Assert.True(AnalyticsManager.DidInitialize);
            Assert.Equal(library.CloudCount, TrainingSessionManager.Instance.CloudCount);
            Assert.NotNull(AnimoSystem.ModelManager);
            Assert.Equal("1.0.0", CommonSaveData.LoadVersion()?.ToString());
        }

        [Fact]
        public void AnUnreadableSaveVersionOrDatabaseFileStopsTheStartAsBadDatabase()
        {
            GameFixture.Reset();
            // An empty Version string alone makes the start stop with BadDatabase.
            File.WriteAllText(Path.Combine(GameFixture.DataPath, "CommonData.json"), "{\"Version\":\"\"}");
            Assert.Equal(AnimoSystemStates.BadDatabase, GameFixture.StartSystem());

            GameFixture.Reset();
            var paths = new AnimoFilePaths(DatabasePath);
            paths.Initialize();
            // A level file cut off mid-object also gives BadDatabase.
            File.WriteAllText(paths.GetLevelFilePath("broken"), "{\"Id\":");
            Assert.Equal(AnimoSystemStates.BadDatabase, GameFixture.StartSystem());
        }

        [Fact]
        public void InstallRunsTheScriptAndALaterStartFindsTheTrainerInstalled()
        {
            GameFixture.Reset(uninstallTrainer: true);
            Assert.Equal(AnimoSystemStates.Uninstalled, GameFixture.StartSystem());

            // Install switches to Installing at once and later to Complete, with progress 1 and
            // the trainer mark file written.
            AnimoSystem.Instance.Install();
            Assert.Equal(AnimoSystemStates.Installing, AnimoSystem.SystemState);
            GameFixture.RunUntil(() => AnimoSystem.SystemState != AnimoSystemStates.Installing);
            Assert.Equal(AnimoSystemStates.Complete, AnimoSystem.SystemState);
            Assert.Equal(1, RuntimeTrainerInstaller.GetProgress());
            Assert.True(File.Exists(GameFixture.TrainerMark));

            // Restarting without clearing data finds the trainer mark and starts straight in
            // Complete.
            GameFixture.Reset(clearData: false);
            Assert.Equal(AnimoSystemStates.Complete, GameFixture.StartSystem());
        }
    }
}
