/*
 * Drives the game's character UI through the test fixture: each test starts a fresh game with
 * cleared data, loads the main scene, then acts as the player by invoking button events, end-edit
 * events and pointer clicks, and runs frames between steps so the UI and save data catch up.
 * Asserts read the results back from the UI, from CommonSaveData, from the level's Animo and from
 * the vision shader's static pixel buffer. The first test restarts without clearing data to show
 * its choices were saved.
 */
using System.Linq;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    public class CharacterPanelTests
    {
        /// <summary>
        /// StartGame clears the data folder, installs the trainer if needed and throws unless the
        /// system reaches Complete; marking every tutorial done before the scene loads keeps
        /// tutorial steps out of the flows below; two 0.02 s frames then let the scene run before
        /// the caller acts.
        /// </summary>
        private static AnimoUI Open(out LevelManager manager)
        {
            GameFixture.StartGame();
            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            manager = MainScene.Load();
            var ui = AnimoUI.Instance;
            GameFixture.RunFrames(2);
            return ui;
        }

        [Fact]
        public void NamesCosmeticsAndTheStatusOfTheChosenAnimoAreSavedAndShown()
        {
            var ui = Open(out var manager);
            var pip = PrefabLibrary.Instance.IntroCharacter.Id;
            var boxes = ui.CharacterBar.CharacterBoxes;
            // At first only the intro Animo's box is shown.
            Assert.True(boxes[0].IsShowing);
            Assert.False(boxes[1].IsShowing);
            // The box's new-checkpoint trigger fires on a new checkpoint only (on a controller that has it; the art's is blank).
            var box = boxes[0];
            box.Anim_OnNewCheckpointReceived = Animator.StringToHash("OnNewCheckpointReceived");
            box.Animator.runtimeAnimatorController = new RuntimeAnimatorController { parameters = new[] { new AnimatorControllerParameter { name = "OnNewCheckpointReceived" } } };
            GameFixture.RunFrames(1);
            // A frame with no new checkpoint leaves the trigger unset.
            Assert.False(box.Animator.GetBool(box.Anim_OnNewCheckpointReceived));
            // The trigger is read straight after the update with no frame run between, so the box
            // reacts as the database changes.
            AnimoSystem.Database.Checkpoints.Update(new CheckpointData(pip, 1700000000, "s1"));
            Assert.True(box.Animator.GetBool(box.Anim_OnNewCheckpointReceived));

            // The first click on a box chooses that Animo and opens its status panel; the photo
            // booth shows the same husk.
            boxes[0].Button.onClick.Invoke();
            GameFixture.RunFrames(2);
            Assert.Equal(pip, ui.SelectedCharacterId);
            Assert.True(ui.StatusPanel.IsShowing);
            Assert.Equal("Pip", ui.StatusPanel.NameText.text);
            var husk = PrefabLibrary.Instance.GetCharacterAsset(pip).HuskId;
            Assert.Equal(husk, ui.PhotoBooth.CurrentCharacter.HuskId);
            Assert.Equal(PhotoBoothStates.Status, ui.PhotoBooth.PhotoBoothState);

            // A second click on the already chosen box opens the character panel in place of the
            // status panel.
            boxes[0].Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            Assert.True(ui.CharacterPanel.IsShowing);
            Assert.False(ui.StatusPanel.IsShowing);
            var tabs = ui.CharacterPanel.Tabs.Mappings;
            tabs.Single(t => t.Value == CharacterPanelTabs.Cosmetics).Tab.Button.onClick.Invoke();
            // The crown is unlocked only once the tab is open; the two frames that follow are what
            // put its box into the hat carousel.
            CommonSaveData.SetCosmeticUnlocked("Crown", true);
            GameFixture.RunFrames(2);
            Assert.True(ui.CharacterPanel.CosmeticsPanel.IsShowing);
            Assert.Equal(PhotoBoothStates.CosmeticsPanel, ui.PhotoBooth.PhotoBoothState);
            var hats = ui.CharacterPanel.CosmeticsPanel.Carousels.Single(c => c.SlotId == CosmeticSlotIds.Hat);
            // Boxes with no cosmetic exist too, so CharacterCosmetic is checked before its id is
            // read.
            var crown = hats.CosmeticBoxes.Single(b => b.CharacterCosmetic && b.CharacterCosmetic.CosmeticId == "Crown");
            crown.Button.onClick.Invoke();
            GameFixture.RunFrames(1);
            Assert.Equal("Crown", CommonSaveData.GetCosmeticData(pip).GetCosmeticId(CosmeticSlotIds.Hat));
            Assert.True(crown.IsSelected);
            // Every husk holds the library's slots; the worn crown shows on the Animo's hat slot and in the photo booth.
            var slotIds = PrefabLibrary.Instance.CosmeticSlotPrefabs.Select(s => s.SlotId);
            Assert.All(PrefabLibrary.Instance.HuskPrefabs, h => Assert.Equal(slotIds, h.GetComponentsInChildren<CosmeticSlot>().Select(s => s.SlotId)));
            foreach (var animo in new Component[] { manager.Level.Controller.GetCharacterBehaviour(pip), ui.PhotoBooth.CurrentCharacter })
            {
                var hat = animo.GetComponentsInChildren<CosmeticSlot>().Single(s => s.SlotId == CosmeticSlotIds.Hat);
                Assert.True(hat.GetCosmetic("Crown").gameObject.activeSelf && !hat.GetCosmetic("Beanie").gameObject.activeSelf);
            }
            var capes = ui.CharacterPanel.CosmeticsPanel.Carousels.Single(c => c.SlotId == CosmeticSlotIds.Cape);
            // The box without a cosmetic clears the cape slot, and the save shows it with no frame
            // run.
            capes.CosmeticBoxes.Single(b => !b.CharacterCosmetic).Button.onClick.Invoke();
            Assert.Null(CommonSaveData.GetCosmeticData(pip).GetCosmeticId(CosmeticSlotIds.Cape));

            // The rename is the last change before quitting: it is saved on its own.
            var name = ui.CharacterPanel.NameField;
            name.EditButton.Button.onClick.Invoke();
            Assert.True(name.IsEditing);
            name.TextField.onEndEdit.Invoke("Sprout");
            GameFixture.RunFrames(1);
            // A second edit, ended with only spaces, closes the field and keeps the earlier name,
            // putting it back in the text field.
            name.EditButton.Button.onClick.Invoke();
            name.TextField.text = "  ";
            name.TextField.onEndEdit.Invoke("  ");
            GameFixture.RunFrames(1);
            Assert.False(name.IsEditing);
            Assert.Equal("Sprout", CommonSaveData.GetCharacterName(pip));
            Assert.Equal("Sprout", name.TextField.text);
            UnityEngine.Application.Quit();

            // Starting again without clearing data reads the name and the worn hat back from the
            // saved files.
            GameFixture.StartGame(clearData: false);
            Assert.Equal("Sprout", CommonSaveData.GetCharacterName(pip));
            Assert.Equal("Crown", CommonSaveData.GetCosmeticData(pip).GetCosmeticId(CosmeticSlotIds.Hat));
        }

        [Fact]
        public void AHuskWokenUpAndAcceptedInThePromptIsUnlocked()
        {
            var ui = Open(out var manager);
            var cave = PrefabLibrary.Instance.QuestIslands.Single(i => i.SaveId == "CaveIsland");
            // The overworld-enter animation event is called by hand, as no animation plays it
            // here.
            manager.OpenOverworld(cave);
            manager.Anim_OnOverworldEnter();
            GameFixture.RunFrames(2);
            // The island's quest, once done, swaps its pre-unlock Autonimo for the husk (QuestIslandController).
            var ember = cave.HuskStates[0].Id;
            var controller = manager.Level.Controller;
            // The Autonimo is the one character with a negative id.
            var autonimo = controller.Characters.Single(c => c.Character.CharacterId < 0);
            var at = autonimo.GridObject.Transform;
            controller.RemoveObjectFromGridAndLevel(autonimo);
            var husk = controller.TryAddCharacterToGridAndLevel(ember, at);
            GameFixture.RunFrames(1);
            Assert.True(husk.IsInHuskMode && husk.CanBeUnlocked);
            Assert.False(CommonSaveData.IsCharacterUnlocked(ember));
            // Its wake-up bubble shows (on a controller that has the flag; the art's is blank).
            var bubble = husk.GetComponentInChildren<WakeUpBubble>();
            bubble.Anim_IsActive = Animator.StringToHash("IsActive");
            bubble.Animator.runtimeAnimatorController = new RuntimeAnimatorController { parameters = new[] { new AnimatorControllerParameter { name = "IsActive", type = AnimatorControllerParameterType.Bool } } };
            GameFixture.RunFrames(1);
            Assert.True(bubble.Animator.GetBool(bubble.Anim_IsActive));

            // The pointer released on it, through the camera over the island, starts the wake-up; declined, the second
            // wake-up plays the repeat dialogue and is accepted.
            // Woken, it is asked for its name: the name field opens with its Imogen name, and the name typed there is saved.
            var asset = PrefabLibrary.Instance.GetCharacterAsset(ember);
            string opened = null;
            // The first pass declines the prompt and the second accepts it, so each wake-up must
            // reach the prompt and leave the unlock state matching the answer.
            foreach (var accept in new[] { false, true })
            {
                Ui.Click(bubble);
                var prompted = false;
                // Each frame the callback plays one step as the player: it answers a prompt still
                // waiting, ends the husk animation once the Animo is unlocked but still a husk,
                // types a name once the name field is editing and the ask-for-name dialogue is no
                // longer queued, and otherwise clicks the UI to move the dialogue on; the pass
                // ends when the husk unlock mode hides, within 20 s of wall clock.
                GameFixture.RunUntil(() =>
                {
                    if (ui.UnlockPrompt.IsShowing && ui.UnlockPrompt.Result == null)
                    {
                        prompted = true;
                        (accept ? ui.UnlockPrompt.YesButton : ui.UnlockPrompt.NoButton).onClick.Invoke();
                    }
                    else if (husk.IsInHuskMode && CommonSaveData.IsCharacterUnlocked(ember))
                    {
                        husk.Animation.OnExitedHuskMode();
                    }
                    else if (ui.CharacterPanel.NameField is { IsEditing: true } field && !DialogueManager.Instance.IsDialogueEnqueued(asset.AskForNameDialogue))
                    {
                        opened = field.TextField.text;
                        field.TextField.onEndEdit.Invoke("Spark");
                    }
                    else
                    {
                        ui.OnPointerClick(null);
                    }
                    return !manager.Editor.HuskUnlockMode.IsShowing;
                }, seconds: 20);
                Assert.True(prompted);
                Assert.Equal(accept, CommonSaveData.IsCharacterUnlocked(ember));
            }
            Assert.False(husk.IsInHuskMode);
            // opened holds the field's text from before "Spark" was typed, so this checks what the
            // field opened with.
            Assert.Equal(asset.ImogenName, opened);
            Assert.Equal("Spark", CommonSaveData.GetCharacterName(ember));
            // Once the view, which carries the camera, has come to the woken Animo.
            var view = Object.FindObjectOfType<CameraTarget>().transform;
            // The default 60 s limit applies while the view moves.
            GameFixture.RunUntil(() => Vector3.Distance(view.position, husk.CameraPivotAnchor.position) < 0.01f);
            // Awake, its bubble hides and lets the pointer through: the click selects the Animo.
            manager.Editor.GridSelection.SelectNull();
            Ui.Click(bubble);
            GameFixture.RunFrames(1);
            Assert.Same(husk.Character, manager.Editor.GridSelection.CurrentGridObject);
            // The woken Animo's box is found by its place in the library's character list.
            Assert.True(ui.CharacterBar.CharacterBoxes[PrefabLibrary.Instance.Characters.FindIndex(c => c.Id == ember)].IsShowing);
        }

        /// <summary>
        /// The vision mask (one texel a world unit from its origin) keeps a fading trail at its world cell when a later point
        /// lowers the origin, and leaves out a point past its 64 texels.
        /// </summary>
        [Fact]
        public void TheVisionMaskKeepsItsTrailInPlaceAndLeavesOutFarPoints()
        {
            Open(out _);
            // The shader is added after the scene loads, and its point list is emptied so points
            // from the level do not add to the mask.
            new GameObject("Vision").AddComponent<GlobalVisionShader>();
            GlobalVisionShader.Points.Clear();
            GameFixture.RunFrames(1);
            var min = GlobalVisionShader.Min;
            GlobalVisionShader.SetPoint(new Vector3(min.x + 5.5f, 0, min.y + 5.5f));
            GameFixture.RunFrames(1);
            // Worked case: the first point sits at texel column 5 of row 5; a point 3 units below
            // the old origin moves Min.x down by 3, so the trail moves to column 8 and the new
            // point lands at column 0.
            GlobalVisionShader.SetPoint(new Vector3(min.x - 3f, 0, min.y + 5.5f));
            GameFixture.RunFrames(1);
            Assert.Equal(min.x - 3f, GlobalVisionShader.Min.x);
            // With rows of 64 texels, row 5 column x is at index 5 * 64 + x: the new point is 255,
            // the emptied column 5 is 0 and the faded trail at column 8 is 229.
            Assert.Equal(new byte[] { 255, 0, 229 }, new[] { 0, 5, 8 }.Select(x => GlobalVisionShader.Pixels[5 * 64 + x]));

            min = GlobalVisionShader.Min;
            // One point lies 70 texels along x and one 70 along y, both past the 64 texels.
            GlobalVisionShader.SetPoint(new Vector3(min.x + 70.5f, 0, min.y + 0.5f));
            GlobalVisionShader.SetPoint(new Vector3(min.x + 0.5f, 0, min.y + 70.5f));
            GameFixture.RunFrames(1);
            // Index 64 + 6 is where column 70 of row 0 would fall if it ran into row 1; it stays
            // 0, and no exception is logged for the far row.
            Assert.Equal(0, GlobalVisionShader.Pixels[64 + 6]);
            Assert.Empty(GameFixture.Exceptions);
        }
    }
}
