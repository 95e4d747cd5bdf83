/*
 * Plays the tutorial chapters in the main scene. Each test loads with a saved tutorial state and
 * reads the controller's DebugPhase text to see what it is waiting for. The helpers act for the
 * player: Talk clicks through dialogue, Drag moves the intro Animo with the editor's dragger, and
 * PlayTheQuestToItsEnd runs quest attempts until the chapter's end dialogue. Training accuracy is
 * driven by writing checkpoints with chosen episode results to the database and selecting them on
 * the agent. The tests also check the saved state after a restart and after the skip button, and
 * that a prebuilt cloud without the Animo ends the tutorial.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>
    /// Job 13: the tutorial island's TutorialQuestController plays its chapters on the player's actions (drags, clicks,
    /// rewards, play), on its timelines' markers and on training accuracy (checkpoints put in the database), saving the
    /// tutorial state. The host's part: animator events (intro end, cloud enter).
    /// </summary>
    public class TutorialTests
    {
        /// <summary>The event system's part: delivers a click on its button during the next frame's Update.</summary>
        private class ClickInFrame : MonoBehaviour
        {
            /// <summary>
            /// Clicks once and then removes itself, so the click lands in the frame after the
            /// component is added rather than at once.
            /// </summary>
            private void Update()
            {
                GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Destroy(this);
            }
        }

        private LevelManager _manager;
        private AnimoUI _ui;
        private TutorialQuestController _tutorial;
        private CharacterBehaviour _intro;

        /// <summary>
        /// Reads the controller's DebugPhase member by name through Ui.Get; phases are compared as
        /// text.
        /// </summary>
        private string Phase => Ui.Get<string>(_tutorial, "DebugPhase");
        private Dialogue Current => _manager.DialogueManager.CurrentDialogue;

        /// <summary>
        /// The state is saved before the scene loads so the controller starts at that chapter.
        /// Island interaction is enabled so drags work, and the opening dialogue is talked through
        /// before the intro character is looked up.
        /// </summary>
        private void Load(TutorialStates state)
        {
            CommonSaveData.SetTutorialState(state);
            _manager = MainScene.Load();
            _ui = AnimoUI.Instance;
            GameFixture.RunFrames(2);
            _tutorial = Object.FindObjectOfType<TutorialQuestController>();
            _manager.Overworld.IslandController.EnableInteraction();
            Talk();
            _intro = _manager.Level.Controller.GetCharacterBehaviour(AnimoSystem.Library.IntroCharacter.Id);
            // It acts on its own between the player's drags; this keeps it from walking off the island meanwhile.
            _intro.WillOverrideActionToPreventDeath = true;
        }

        /// <summary>Clicks through whatever is said, phrase by phrase.</summary>
        private void Talk()
        {
            GameFixture.RunFrames(3);
            // The 40-click cap keeps a dialogue that never ends from hanging the test; each click
            // goes to the main box if it shows, otherwise to the secondary box.
            for (var i = 0; i < 40 && Current != null; i++)
            {
                (_ui.DialogueBox.IsShowing ? _ui.DialogueBox : _ui.SecondaryDialogueBox).DialogueButton.onClick.Invoke();
                GameFixture.RunFrames(1);
            }
            GameFixture.RunFrames(2);
        }

        /// <summary>Lets the chapter's quest attempts run, talking through each reset, until its end dialogue is said.</summary>
        private void PlayTheQuestToItsEnd(string chapter)
        {
            // Talks through any reset dialogue so the next attempt can start, and stops once the
            // end dialogue is current; Talk then clicks through that dialogue.
            GameFixture.RunUntil(() =>
            {
                if (Current?.name == $"Tut_{chapter}_Reset") Talk();
                return Current?.name == $"Tut_{chapter}_End";
            }, _manager.Level.StepDelay);
            Talk();
        }

        private void Drag(Vec2Int cell)
        {
            // Runs a full drag of the intro character to the cell's surface point, then two frames
            // so the tutorial can react.
            var dragger = _manager.Editor.Dragger;
            dragger.OnDragStarted(_intro.Character);
            dragger.OnDragUpdated(cell.ToSurface(_manager.Level.Grid));
            dragger.OnDragCompleted();
            GameFixture.RunFrames(2);
        }

        [Fact]
        public void IntroAdvancesOnPlacementAndWaterAndARestartResumesAtTheNextChapter()
        {
            GameFixture.StartGame();
            Load(TutorialStates.NotStarted);
            Assert.Equal("WaitForTimelineAction", Phase);
            GameFixture.RunUntil(() => Phase != "WaitForTimelineAction"); // the float-in plays to its marker
            var chapter = Ui.Get<IntroTutorialChapter>(_tutorial, "IntroChapter");
            // It floats in where its husk does, on the island's ground, and lands on the highlighted cell.
            Assert.Equal(_manager.Level.View.WorldToGridPosition(Ui.Get<Transform>(chapter, "FloatInAnimoHusk").position).XZ, _intro.Character.Cell);
            Assert.True(_intro.Character.IsOnGrid && !_intro.Character.IsInDeepWater);
            var target = _manager.Level.View.WorldToGridPosition(Ui.Get<Transform>(chapter, "SoliloquyAnimoHusk").position + Vector3.up * 0.5f);
            // The first drag goes one cell right of the target; the phase stays on the highlight
            // step, so only the highlighted cell moves it on.
            Drag(target.XZ + Vec2Int.Right);
            Assert.Equal(target.XZ + Vec2Int.Right, _intro.Character.Cell); // the highlight is not at the island's edge
            Assert.Equal("HighlightAndWaitForCharacterPositionAsync", Phase);
            Drag(target.XZ);
            // The cell the Animo reaches is where the position highlight stands.
            Assert.Equal(_manager.Level.View.WorldToGridPosition(_tutorial.PositionHighlight.transform.position).XZ, _intro.Character.Cell);
            Assert.Equal("WaitForTimelineAction", Phase);
            GameFixture.RunUntil(() => Current != null); // the soliloquy plays its markers to its end
            Assert.False(_intro.IsInHuskMode);
            Assert.Equal("Tut_NoticesMovement", Current.name);
            Talk();
            Assert.Equal("WaitForFallInWater", Phase);

            // Cell (7, 5) puts the Animo in water and brings the fall dialogue; the state is saved
            // only after the next drag, to (5, 5).
            Drag(new Vec2Int(7, 5));
            Assert.Equal("Tut_FallInWater", Current.name);
            Talk();
            Assert.Equal(TutorialStates.NotStarted, CommonSaveData.GetTutorialState());
            Drag(new Vec2Int(5, 5));
            Assert.Equal(TutorialStates.CompletedIntro, CommonSaveData.GetTutorialState());
            Assert.Equal("Tut_Dense_Intro", Current.name);

            GameFixture.RunFrames(5);
            // Restarting without clearing data reloads with the saved CompletedIntro state, so no
            // dialogue plays and the controller waits for the dense quest to start.
            GameFixture.StartGame(clearData: false);
            _manager = MainScene.Load();
            _ui = AnimoUI.Instance;
            _tutorial = Object.FindObjectOfType<TutorialQuestController>();
            GameFixture.RunFrames(3);
            Assert.Null(Current);
            Assert.Equal("WaitForQuestStartAsync", Phase);
        }

        [Fact]
        public void DenseChapterAdvancesOnTheQuestTrainingAccuracyAndAttempts()
        {
            GameFixture.StartGame();
            Load(TutorialStates.CompletedIntro);
            Talk();
            Assert.Equal("WaitForQuestStartAsync", Phase);
            var quest = _manager.Overworld.IslandController.GetQuestBehaviour("Tutorial_Dense");
            // Dragging the Animo onto the quest's first marker cell starts the quest.
            var marker = quest.Markers[0].GridObject.Cell;
            Drag(marker);
            Assert.Equal(QuestStates.InProgress, quest.State);
            PlayTheQuestToItsEnd("Dense");
            Assert.Equal("SetUpCloud", Phase);
            _manager.Anim_OnCloudEnter();
            Talk();
            Assert.Equal("WaitForSessionCreate", Phase);
            var add = _ui.AgentSessionPanel.RewardList.RewardElements[0].AddButton.Arrow;
            Assert.True(add.IsShowing); // no reward yet: the add button is pointed at

            var data = AnimoSystem.Database.Agents.Get(_intro.Character.CharacterId);
            // Adding a reward straight to the agent data enables the training settings and hides
            // the pointer arrow.
            data.CurrentRewards.Add(new RewardFunction { Reward = CrystalRewards.Collect, RewardAmount = RewardAmounts.Large });
            GameFixture.RunFrames(2);
            Assert.True(UIState.Instance.AreTrainingSettingsEnabled);
            Assert.False(add.IsShowing);
            _manager.TrainingCloud.CloudLevels[0].Play();
            GameFixture.RunUntil(() => TrainingSessionManager.Instance.GetSessionOnCloud(0)?.State == TrainingSession.States.Training);
            Talk();
            Assert.Equal("WaitForAccuracy", Phase);

            var session = TrainingSessionManager.Instance.GetSessionOnCloud(0);
            // Checkpoint timestamps start after the session's own and rise by one per call, so
            // each new checkpoint is later than the one before.
            var timestamp = session.Timestamp + 1000;
            void Checkpoint(int collected)
            {
                // Each checkpoint holds one episode whose collected count is the argument; it is
                // stored, selected on the agent, and the agent is saved so the controller sees it.
                var checkpoint = new CheckpointData(data.Id, timestamp++, session.Id) { Episodes = new[] { new EpisodeData(10, new[] { 1f }, new[] { collected }) } };
                AnimoSystem.Database.Checkpoints.Update(checkpoint);
                data.AddAndSelectCheckpoint(checkpoint);
                AnimoSystem.Database.Agents.Update(data);
                GameFixture.RunFrames(3);
            }
            // A count of 3 brings the 20 dialogue, and a count of 10 brings the achieved one.
            Checkpoint(3);
            Assert.Equal("Tut_Dense_Acc_20", Current.name);
            Talk();
            Assert.Equal("WaitForAccuracy", Phase);
            Checkpoint(10);
            Assert.Equal("Tut_Dense_Achieved", Current.name);
            Talk();
            GameFixture.RunUntil(() => session.State == TrainingSession.States.Stopped, seconds: 10); // the trainer process ends in its own time
            _manager.Anim_OnOverworldEnter();
            Talk();
            Assert.Equal("Waiting for Wake Up.", Phase);
            // Back on the island after reaching accuracy, the reattempt dialogue has been said but
            // the encourage dialogue has not.
            Assert.True(CommonSaveData.HasSaidDialogue("Tut_Dense_Reattempt") && !CommonSaveData.HasSaidDialogue("Tut_Dense_Encourage"));

            _manager.WakeUpCharacter(data.Id);
            Talk();
            // Five rounds of dragging onto the marker and then two cells right, talking after
            // each; the state stays CompletedIntro and the skip button appears.
            for (var i = 0; i < 5; i++)
            {
                Drag(marker);
                Drag(marker + Vec2Int.Right * 2);
                Talk();
            }
            Assert.Equal(TutorialStates.CompletedIntro, CommonSaveData.GetTutorialState());
            Assert.True(_tutorial.SkipButton.gameObject.activeSelf);
            // The skip click arrives in the next frame's Update through ClickInFrame, and the loop
            // clicks through dialogue until the fjord intro is current.
            _tutorial.SkipButton.gameObject.AddComponent<ClickInFrame>();
            GameFixture.RunUntil(() =>
            {
                if (Current != null && Current.name != "Tut_Fjord_Intro") _ui.DialogueBox.DialogueButton.onClick.Invoke();
                return Current?.name == "Tut_Fjord_Intro";
            });
            Assert.Equal(TutorialStates.CompletedDense, CommonSaveData.GetTutorialState());
            // The skipped quest's cosmetic, one of the library's, is unlocked all the same.
            var cosmetic = quest.Options.UnlockedCosmetic.CosmeticId;
            // The cosmetic id must resolve to a cosmetic in the prefab library and be unlocked in
            // save data.
            Assert.True(PrefabLibrary.Instance.GetCosmetic(cosmetic) && CommonSaveData.IsCosmeticUnlocked(cosmetic));
        }

        [Fact]
        public void ACloudBuiltWithoutTheAnimoThatCannotTakeItsCentreEndsTheTutorial()
        {
            GameFixture.StartGame();
            Load(TutorialStates.CompletedIntro);
            // The dense chapter's prebuilt cloud saved without the Animo, and with a hole at its centre.
            var chapter = Ui.Get<DenseTutorialChapter>(_tutorial, "DenseChapter");
            // Reads the chapter's prebuilt level, removes its first character, clears the floor at
            // the grid's centre and writes the level back as the chapter's asset.
            var level = AnimoSerializer.FromJson<LevelData>(Ui.Get<TextAsset>(chapter, "CrystalPrebuiltLevel").text);
            level.SavedGrid.RemoveFromGridImmediate(level.SavedGrid.Characters[0]);
            Assert.True(level.SavedGrid.TrySetFloorHeightImmediateAt(level.SavedGrid.Size / 2, null));
            Ui.Set(chapter, "CrystalPrebuiltLevel", new TextAsset(AnimoSerializer.ToJson(level)));
            Talk();
            Drag(_manager.Overworld.IslandController.GetQuestBehaviour("Tutorial_Dense").Markers[0].GridObject.Cell);
            PlayTheQuestToItsEnd("Dense");
            _manager.Anim_OnCloudEnter();
            Talk();
            // The chapter logs that it could not spawn the character and saves CompletedAll,
            // ending the tutorial.
            Assert.Contains(GameFixture.Exceptions, e => e.Contains("Could not spawn a character required for tutorial"));
            Assert.Equal(TutorialStates.CompletedAll, CommonSaveData.GetTutorialState());
        }

        [Fact]
        public void FjordChapterAdvancesOnTheBuiltCloudRewardsAccuracyAndAttemptsToCompletedAll()
        {
            GameFixture.StartGame();
            Load(TutorialStates.CompletedDense);
            Assert.Equal("WaitForQuestStartAsync", Phase);
            var quest = _manager.Overworld.IslandController.GetQuestBehaviour("Tutorial_Fjord");
            var marker = quest.Markers[0].GridObject.Cell;
            Drag(marker);
            PlayTheQuestToItsEnd("Fjord");
            _manager.Anim_OnCloudEnter();
            Talk();
            Assert.Equal("Tut_Fjord_TooSmall", Current?.name);
            Talk();
            Assert.Equal("WaitForTilesSet", Phase);
            var tooSmall = Ui.Get<GameObject>(Ui.Get<FjordTutorialChapter>(_tutorial, "FjordChapter"), "TooSmallReminder");
            GameFixture.RunFrames(2, _tutorial.ReminderDelaySecs); // its reminder shows after a while
            Assert.True(tooSmall.activeSelf);

            var cloud = _manager.TrainingCloud.CloudLevels[0].Level;
            // c is the grid centre; Side sets the two cells two to the right and one above and
            // below it.
            var c = cloud.Grid.Size / 2;
            void Side(int? height)
            {
                for (var z = -1; z <= 1; z += 2)
                {
                    cloud.Controller.TrySetFloorHeight(c + new Vec2Int(2, z), height);
                }
                GameFixture.RunFrames(3);
            }
            // After these two cells and both sides are at height 1, the controller reports too few
            // tiles; clearing the sides brings the too-small reminder back.
            cloud.Controller.TrySetFloorHeight(c + new Vec2Int(2, 0), 1);
            cloud.Controller.TrySetFloorHeight(c + new Vec2Int(3, 0), 1);
            Side(1);
            Assert.Equal("Tut_Fjord_TooFew", Current?.name);
            Talk();
            Assert.False(tooSmall.activeSelf);
            Side(null); // too small again: its reminder shows again
            Assert.True(tooSmall.activeSelf);
            Side(1);
            // Two crystals, one cell down-left of the centre and three cells right of it, move the
            // chapter on to the rewards dialogue.
            cloud.Controller.TryAddItemToGridAndLevel(new ItemVariantId(TypeIds.Crystal), (c - Vec2Int.One).ToSurfaceTransform(cloud.Grid), true);
            cloud.Controller.TryAddItemToGridAndLevel(new ItemVariantId(TypeIds.Crystal), (c + new Vec2Int(3, 0)).ToSurfaceTransform(cloud.Grid), true);
            GameFixture.RunFrames(3);
            Assert.Equal("Tut_Fjord_Rewards", Current?.name);
            Talk();
            Assert.Equal("WaitForSessionCreate", Phase);

            var data = AnimoSystem.Database.Agents.Get(_intro.Character.CharacterId);
            // The rule gives a negative amount for becoming the Water state.
            data.CurrentRewards.Add(new RewardFunction { Reward = StateRewards.Become, RewardAmount = RewardAmounts.Minus10, Target = RewardTarget.State(CharacterObject.States.Water) });
            GameFixture.RunFrames(2);
            Assert.True(UIState.Instance.AreTrainingSettingsEnabled);
            _manager.TrainingCloud.CloudLevels[0].Play();
            GameFixture.RunUntil(() => TrainingSessionManager.Instance.GetSessionOnCloud(0)?.State == TrainingSession.States.Training);
            var ends = _manager.TrainingCloud.CloudLevels[0].LevelData.EndConditions;
            // The fjord cloud's end conditions are a 40-step limit and one required type,
            // TypeIds.Reward.
            Assert.Equal((40, TypeIds.Reward), (ends.StepLimit, Assert.Single(ends.RequiredObjects)));
            Talk();
            Assert.Equal("WaitForAccuracy", Phase);

            var session = TrainingSessionManager.Instance.GetSessionOnCloud(0);
            var timestamp = session.Timestamp + 1000;
            void Checkpoint(int collected)
            {
                // Episodes here carry two reward values and two counts, with the second count
                // always zero.
                var checkpoint = new CheckpointData(data.Id, timestamp++, session.Id) { Episodes = new[] { new EpisodeData(10, new[] { 1f, 0f }, new[] { collected, 0 }) } };
                AnimoSystem.Database.Checkpoints.Update(checkpoint);
                data.AddAndSelectCheckpoint(checkpoint);
                AnimoSystem.Database.Agents.Update(data);
                GameFixture.RunFrames(3);
            }
            // A count of 1 brings the 30 dialogue; the first count of 2 keeps the phase waiting,
            // and the second count of 2 brings the achieved dialogue.
            Checkpoint(1);
            Assert.Equal("Tut_Fjord_Acc_30", Current?.name);
            Talk();
            Checkpoint(2);
            Assert.Equal("WaitForAccuracy", Phase);
            Checkpoint(2);
            Assert.Equal("Tut_Fjord_Achieved", Current?.name);
            Talk();
            _manager.Anim_OnOverworldEnter();
            Talk();
            Assert.Equal("Waiting for Wake Up.", Phase);
            Assert.True(CommonSaveData.HasSaidDialogue("Tut_Fjord_Reattempt") && !CommonSaveData.HasSaidDialogue("Tut_Fjord_Encourage"));

            _manager.WakeUpCharacter(data.Id);
            Talk();
            // Four rounds of dragging onto the marker and then two cells right; the state stays
            // CompletedDense and the skip button appears.
            for (var i = 0; i < 4; i++)
            {
                Drag(marker);
                Drag(marker + Vec2Int.Right * 2);
                Talk();
            }
            Assert.Equal(TutorialStates.CompletedDense, CommonSaveData.GetTutorialState());
            Assert.True(_tutorial.SkipButton.gameObject.activeSelf);
            _tutorial.SkipButton.gameObject.AddComponent<ClickInFrame>();
            // Clicks through any dialogue until the skip has saved CompletedAll.
            GameFixture.RunUntil(() =>
            {
                if (Current != null) _ui.DialogueBox.DialogueButton.onClick.Invoke();
                return CommonSaveData.GetTutorialState() == TutorialStates.CompletedAll;
            });
            // Only the checkpoints put in the database (they carry no model file) may have failed.
            Assert.All(GameFixture.Exceptions, e => Assert.Contains("model.onnx", e));
        }
    }
}
