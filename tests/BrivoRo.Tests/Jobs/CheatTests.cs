/*
 * Sets ANIMO_CHEATS before any test code in the assembly runs. It then checks that pressing A
 * alone unlocks nothing, while Shift+A unlocks what the demo allows: characters usable in the
 * demo, only the first ball variant, every cosmetic, cinematic and quest island. The last story
 * state stays unmet.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using BrivoRo.Animo.Constants;
using UnityEngine.InputSystem;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Job 20: Shift+A unlocks everything while cheats are on (ANIMO_CHEATS), behind the demo limit.</summary>
    public class CheatTests
    {
        /// <summary>CheatCodes reads the variable once per process, so it is set before any game code runs.</summary>
        [ModuleInitializer]
        internal static void EnableCheats() => Environment.SetEnvironmentVariable("ANIMO_CHEATS", "on");

        [Fact]
        public void ShiftAUnlocksEverythingTheDemoAllows()
        {
            GameFixture.StartGame();
            var keyboard = Keyboard.current;
            var library = AnimoSystem.Library;
            // The keys are released in finally, so a failed assertion cannot leave them held down
            // on Keyboard.current for later tests.
            try
            {
                keyboard.aKey.Press();
                GameFixture.RunFrames(2);
                Assert.False(CommonSaveData.IsCharacterUnlocked(2));

                keyboard.aKey.Release();
                keyboard.shiftKey.Press();
                keyboard.aKey.Press();
                // One frame with both keys held is enough for the shortcut to act.
                GameFixture.RunFrames(1);
            }
            finally
            {
                keyboard.aKey.Release();
                keyboard.shiftKey.Release();
            }

            Assert.True(EditorPrefUtils.IsDemoMode);
            // Each character's unlocked flag must equal its UsableInDemo flag, so this one check
            // covers both the demo characters being unlocked and the others staying locked.
            Assert.All(library.Characters, c => Assert.Equal(c.UsableInDemo, CommonSaveData.IsCharacterUnlocked(c.Id)));
            Assert.True(CommonSaveData.IsItemUnlocked(new ItemVariantId(TypeIds.Ball, 0)));
            Assert.False(CommonSaveData.IsItemUnlocked(new ItemVariantId(TypeIds.Ball, 1)));
            Assert.All(library.CosmeticSlotPrefabs.SelectMany(s => s.Cosmetics), c => Assert.True(CommonSaveData.IsCosmeticUnlocked(c.CosmeticId)));
            Assert.All(library.Cinematics, c => Assert.True(c.HasBeenWatched));
            Assert.All(library.QuestIslands, i => Assert.True(CommonSaveData.HasVisitedIsland(i.SaveId)));
            Assert.False(library.StoryStates[^1].IsMet());
        }
    }
}
