/*
 * Sets every kind of player save data through CommonSaveData, PlayerPrefs and the database. It
 * then quits, restarts without clearing data, and checks that each value came back. The second
 * test checks that a quest marked uncompleted for two characters survives a restart when it is the
 * last change before quitting. It checks the same for clearing the manual unlocks.
 */
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using UnityEngine;
using Xunit;

namespace BrivoRo.Tests.Game
{
    /// <summary>Job 17: what the player did survives quitting and starting again.</summary>
    public class SaveDataTests
    {
        [Fact]
        public void EverythingSavedSurvivesQuitAndRestart()
        {
            GameFixture.StartGame();
            var library = AnimoSystem.Library;
            // Any character except the intro one, whose id is also used below as the agent id.
            var character = library.Characters.First(c => c != library.IntroCharacter).Id;
            var island = library.QuestIslands[0];
            // The first quest asset that tests true under Unity's object truthiness.
            var quest = island.QuestAssets.First(q => q).QuestId;
            CommonSaveData.SetTutorialState(TutorialStates.CompletedDense);
            CommonSaveData.SetCharacterName(character, "Pebble");
            CommonSaveData.SetCharacterUnlocked(character, true);
            CommonSaveData.SetItemUnlocked(new ItemVariantId(TypeIds.Axe), true, false);
            CommonSaveData.SetItemBarItems(new List<ItemVariantId?> { new ItemVariantId(TypeIds.Axe) });
            CommonSaveData.SetCosmeticUnlocked("hat", true);
            CommonSaveData.SetCinematicWatched("finale", true);
            CommonSaveData.SetSaidDialogue("hello", true);
            CommonSaveData.SetInfoPanelSeen("rewards", true);
            CommonSaveData.SetVisitedIsland(island.SaveId);
            CommonSaveData.SetQuestCompleted(quest, true);
            CommonSaveData.SetQuestAttempts(quest, 3);
            CommonSaveData.SetManualUnlockClear("gate", true);
            PlayerPrefs.SetFloat("Music", 0.25f);
            AnimoSystem.Database.Agents.Update(new AgentData { Id = character, SensorConfigs = DefaultAnimoSensorConfigs.GetDefaultSensorConfigs(character) });
            var level = AnimoSystem.Database.Levels.Get(library.MainIsland.SaveId);
            // The centre floor of the saved main island level is raised to 4, and only the
            // database copy is updated.
            level.SavedGrid.TrySetFloorHeightImmediateAt(level.SavedGrid.CentreCell, 4);
            AnimoSystem.Database.Levels.Update(level);
            Application.Quit();

            // clearData false keeps the files written before Quit, so every value below is read
            // from disk.
            GameFixture.StartGame(clearData: false);
            Assert.Equal(TutorialStates.CompletedDense, CommonSaveData.GetTutorialState());
            Assert.Equal("Pebble", CommonSaveData.GetCharacterName(character));
            Assert.True(CommonSaveData.IsCharacterUnlocked(character));
            Assert.True(CommonSaveData.IsItemUnlocked(new ItemVariantId(TypeIds.Axe)));
            Assert.Contains(new ItemVariantId(TypeIds.Axe), CommonSaveData.GetItemBarItems());
            Assert.True(CommonSaveData.IsCosmeticUnlocked("hat"));
            Assert.True(CommonSaveData.HasCinematicBeenWatched("finale"));
            Assert.True(CommonSaveData.HasSaidDialogue("hello"));
            Assert.True(CommonSaveData.HasInfoPanelBeenSeen("rewards"));
            Assert.True(CommonSaveData.HasVisitedIsland(island.SaveId));
            Assert.True(CommonSaveData.HasQuestBeenCompleted(quest));
            Assert.Equal(3, CommonSaveData.GetQuestAttempts(quest));
            Assert.True(CommonSaveData.GetManualUnlockClear("gate"));
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("Music", 1f));
            Assert.NotNull(AnimoSystem.Database.Agents.Get(character));
            var savedLevel = AnimoSystem.Database.Levels.Get(library.MainIsland.SaveId);
            Assert.Equal(4, savedLevel.SavedGrid.GetFloorHeight(savedLevel.SavedGrid.CentreCell));
        }

        [Fact]
        public void ClearedUnlocksAndAQuestUncompletedForSeveralAnimoAreSavedOnTheirOwn()
        {
            GameFixture.StartGame();
            var level = Jobs.MainScene.Load(true).Level;
            var grid = level.Grid;
            var pip = level.Controller.GetCharacterBehaviour(PrefabLibrary.Instance.IntroCharacter.Id);
            // Scans outward from the centre for the first cell that accepts a character, so the
            // second character does not collide with pip.
            var free = GridUtils.IterateByDistance(grid.Size.X).Select(o => grid.CentreCell + o).First(c => grid.CanPlace(TypeIds.UI_Character, c));
            // Adds a second character whose id is pip's plus one, on the surface of that free
            // cell.
            var other = level.Controller.TryAddCharacterToGridAndLevel(pip.Character.CharacterId + 1, new GridTransform(grid.GetSurfacePosition(free)));
            Assert.NotNull(other);
            // The quest is first completed for pip alone, and one frame runs before it is
            // reversed.
            CommonSaveData.SetQuestCompleted("race", new List<CharacterBehaviour> { pip }, true);
            CommonSaveData.SetManualUnlockClear("gate", true);
            GameFixture.RunFrames(1);

            // Each change below is the last one before quitting.
            CommonSaveData.SetQuestCompleted("race", new List<CharacterBehaviour> { pip, other }, false);
            // Uncompleting for both characters clears the flag at once, and it stays cleared after
            // the restart.
            Assert.False(CommonSaveData.HasQuestBeenCompleted("race"));
            Application.Quit();
            GameFixture.StartGame(clearData: false);
            Assert.False(CommonSaveData.HasQuestBeenCompleted("race"));
            Assert.True(CommonSaveData.GetManualUnlockClear("gate"));

            // Clearing manual unlocks is the only change before the next quit, and gate reads
            // false afterwards.
            CommonSaveData.ClearManualUnlocks();
            Application.Quit();
            GameFixture.StartGame(clearData: false);
            Assert.False(CommonSaveData.GetManualUnlockClear("gate"));
        }
    }
}
