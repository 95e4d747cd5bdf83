/*
 * Loads the main scene and drives DialogueManager and the canvas through clicks, MoveNext and
 * frames. The first test covers queueing, advancing phrase by phrase, playing each dialogue once,
 * forced replay, pausing a timeline through DialogueReceiver, placing the Imogen talking sound,
 * and teardown. The second moves the current story state through save conditions and checks the
 * hint Imogen's portrait offers. The third plays the first cinematic, restarts partway through,
 * and checks that it finishes and is remembered. Save data carries over each StartGame(clearData:
 * false).
 */
using BrivoRo.Animo.Game.UI;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Job 14: dialogue, story states, Imogen's hints and cinematics, on the main island's scene and canvas.</summary>
    public class DialogueTests
    {
        /// <summary>
        /// Makes a dialogue asset with one phrase per text, with ids numbered from 0 in the order
        /// given.
        /// </summary>
        private static Dialogue Make(string name, params string[] texts)
        {
            var dialogue = ScriptableObject.CreateInstance<Dialogue>();
            dialogue.name = name;
            for (var i = 0; i < texts.Length; i++)
            {
                dialogue.Phrases.Add(new DialoguePhrase { Id = i, Text = texts[i] });
            }
            return dialogue;
        }

        /// <summary>
        /// Two frames let the scene and canvas finish starting; the dialogue manager comes back
        /// through the out parameter and the UI as the return value.
        /// </summary>
        private static AnimoUI Load(out DialogueManager dialogues)
        {
            var manager = MainScene.Load(true);
            var ui = AnimoUI.Instance;
            GameFixture.RunFrames(2);
            dialogues = manager.DialogueManager;
            return ui;
        }

        [Fact]
        public void DialoguesQueueAndPlayPhraseByPhraseOnceAndTimelinesWaitForThem()
        {
            GameFixture.StartGame();
            var ui = Load(out var dialogues);
            var (a, b) = (Make("A", "One.", "Two."), Make("B", "Three."));
            dialogues.TriggerDialogue(a);
            // A trigger that arrives while another dialogue plays joins the queue behind it rather
            // than replacing it.
            dialogues.TriggerDialogue(b);
            Assert.Same(a, dialogues.CurrentDialogue);
            Assert.True(dialogues.IsDialogueEnqueued(b));
            GameFixture.RunFrames(1);
            // Either box can carry the dialogue, so the test takes whichever one is showing.
            DialogueBox box = ui.DialogueBox.IsShowing ? ui.DialogueBox : ui.SecondaryDialogueBox;
            Assert.True(box.IsShowing);
            GameFixture.RunFrames(2);
            Assert.True(dialogues.IsTalking);

            // The first click, made while letters are still appearing, reveals them all and stays
            // on phrase 0; the second click moves on to phrase 1.
            box.DialogueButton.onClick.Invoke();
            Assert.Equal(0, dialogues.CurrentPhraseIndex);
            Assert.True(box.TextAnimator.allLettersShown);
            box.DialogueButton.onClick.Invoke();
            Assert.Equal(1, dialogues.CurrentPhraseIndex);
            // Thirty frames let the last phrase finish typing, so IsTalking turns false; the next
            // click ends a and starts the queued b.
            GameFixture.RunFrames(30);
            Assert.False(dialogues.IsTalking);
            box.DialogueButton.onClick.Invoke();
            Assert.Same(b, dialogues.CurrentDialogue);
            GameFixture.RunFrames(30);
            box.DialogueButton.onClick.Invoke();
            Assert.Null(dialogues.CurrentDialogue);
            GameFixture.RunFrames(1);
            Assert.False(box.IsShowing);

            // Dialogue a has already been said, so triggering it again plays nothing; passing true
            // makes it play anyway.
            dialogues.TriggerDialogue(a);
            Assert.Null(dialogues.CurrentDialogue);
            dialogues.TriggerDialogue(null); // an asset's missing dialogue plays the scene's stand-in
            Assert.Equal("MissingDialogue", dialogues.CurrentDialogue.name);
            dialogues.MoveNext();
            dialogues.TriggerDialogue(a, true);
            Assert.Same(a, dialogues.CurrentDialogue);
            dialogues.MoveNext();
            dialogues.MoveNext();

            var timeline = new GameObject("Timeline");
            var director = timeline.AddComponent<PlayableDirector>();
            timeline.AddComponent<DialogueReceiver>().Director = director;
            director.Play();
            var marker = ScriptableObject.CreateInstance<DialogueMarker>();
            marker.Dialogue = Make("C", "Four.");
            // The marker reaches the receiver directly through Notify; the director stays paused
            // until the dialogue is moved past, then plays on.
            director.Notify(marker);
            GameFixture.RunFrames(1);
            Assert.Equal(PlayState.Paused, director.state);
            dialogues.MoveNext();
            GameFixture.RunFrames(1);
            Assert.Equal(PlayState.Playing, director.state);
            director.Pause(); // the timeline ends and stops: the said dialogue no longer plays it
            GameFixture.RunFrames(1);
            Assert.Equal(PlayState.Paused, director.state);

            // The scene's list of Imogens starts with one switched off: the sound is where the other one speaks.
            var off = new GameObject("Off");
            off.SetActive(false);
            // The inactive Imogen is put first in the list; after a frame the talking sound sits
            // at the active Imogen's position, (3,0,1).
            dialogues.Imogens.Insert(0, off.AddComponent<Imogen>());
            var on = new GameObject("On").AddComponent<Imogen>();
            on.transform.position = new Vector3(3, 0, 1);
            GameFixture.RunFrames(1);
            Assert.Equal(on.transform.position, dialogues.TalkingEvent.transform.position);
            LevelEditor.GoToTitle(); // the scene goes, this Imogen after the manager
            GameFixture.RunFrames(1);
            // GameFixture.Exceptions collects logged exceptions, and none may come from
            // Imogen.OnDisable while the scene is torn down.
            Assert.DoesNotContain(GameFixture.Exceptions, e => e.Contains("Imogen.OnDisable"));

            // Restarting without clearing data shows that the said flags are saved, including the
            // one for the marker's dialogue.
            GameFixture.StartGame(clearData: false);
            Assert.True(a.HasBeenSaid && b.HasBeenSaid && marker.Dialogue.HasBeenSaid);
        }

        [Fact]
        public void StoryStatesUnlockInOrderAndImogenOffersTheirHints()
        {
            GameFixture.StartGame();
            var library = AnimoSystem.Library;
            var states = library.StoryStates;
            Assert.Same(states[0], CommonSaveData.GetCurrentStoryState());
            // With character 2 unlocked and Garden_Sparks complete, states[2] reports its
            // conditions met, yet the current state stays states[0]; it only moves to states[2]
            // once GardenIsland has been visited.
            CommonSaveData.SetCharacterUnlocked(2, true);
            CommonSaveData.SetQuestCompleted("Garden_Sparks", true);
            Assert.True(states[2].AreConditionsMet());
            Assert.Same(states[0], CommonSaveData.GetCurrentStoryState());
            CommonSaveData.SetVisitedIsland("GardenIsland");
            Assert.Same(states[2], CommonSaveData.GetCurrentStoryState());
            // Resetting to states[1] also rolls back saved progress made past it, including
            // character 2's unlock.
            CommonSaveData.ResetStoryState(states[1]);
            Assert.Same(states[1], CommonSaveData.GetCurrentStoryState());
            Assert.False(CommonSaveData.IsCharacterUnlocked(2));

            var ui = Load(out var dialogues);
            var portrait = Object.FindObjectOfType<ImogenPortrait>();
            GameFixture.RunFrames(1);
            Assert.False(portrait.Photobooth.gameObject.activeSelf);

            // With the info panel open the portrait offers a hint. Clicking the bubble plays the
            // cave hint and selects CaveIsland in the island list, and the hint then turns off.
            ui.ShowPanel(Panels.Info);
            GameFixture.RunFrames(2);
            Assert.Equal(HintDialogueStates.Hint, portrait.GetHintState());
            portrait.HintBubble.Button.onClick.Invoke();
            Assert.Equal("Story2_HintCave", dialogues.CurrentDialogue.name);
            Assert.Equal("CaveIsland", ((InfoPanelIslandButton)ui.InfoPanel.IslandList.SelectedButton).Island.SaveId);
            Assert.Equal(HintDialogueStates.Off, portrait.GetHintState());
        }

        [Fact]
        public void ACinematicPlaysInItsStoryStateUntilItsTimelineEndsAndIsRemembered()
        {
            GameFixture.StartGame();
            // Resetting to the first cinematic's story state makes that state current, so the
            // cinematic starts when the scene loads.
            var finale = AnimoSystem.Library.Cinematics[0];
            CommonSaveData.ResetStoryState(finale.StoryState);
            Assert.Same(finale.StoryState, CommonSaveData.GetCurrentStoryState());
            Load(out var dialogues);
            GameFixture.RunFrames(60); // the dialogue marker is at 1 s
            Assert.NotNull(dialogues.CurrentDialogue);
            GameFixture.StartGame(clearData: false); // closed mid-Finale: it plays again, words and all
            Load(out dialogues);
            var timeline = Ui.Get<AnimoTimelineReceiver>(Object.FindObjectOfType<Cinematic>(), "Timeline");
            Assert.True(Cinematic.IsInCinematic);
            // Navigation stays off for as long as the cinematic is playing.
            Assert.False(UIState.Instance.IsNavigationEnabled);

            GameFixture.RunFrames(60);
            // After 60 more frames the timeline sits paused at its dialogue marker, and the
            // dialogue that is playing belongs to this cinematic.
            Assert.Equal(PlayState.Paused, timeline.TimelineDirector.state);
            var dialogue = dialogues.CurrentDialogue;
            Assert.Same(AnimoSystem.Library.Cinematics[0], dialogue.Categorization.AssociatedCinematic);
            // Phrases are checked in order, and the timeline stays paused while any phrase is on
            // screen, even after 30 frames of typing.
            for (var i = 0; i < dialogue.Phrases.Count; i++)
            {
                Assert.Equal(i, dialogues.CurrentPhraseIndex);
                GameFixture.RunFrames(30);
                Assert.Equal(PlayState.Paused, timeline.TimelineDirector.state);
                dialogues.MoveNext();
            }
            GameFixture.RunFrames(60); // the timeline plays on to its end at 2 s
            // Once the timeline ends its object is deactivated, the cinematic flag clears and
            // navigation comes back.
            Assert.False(timeline.gameObject.activeSelf);
            Assert.False(Cinematic.IsInCinematic);
            Assert.True(UIState.Instance.IsNavigationEnabled);

            GameFixture.StartGame(clearData: false);
            Load(out _);
            // After another restart the cinematic counts as watched and does not start again.
            Assert.True(Object.FindObjectOfType<Cinematic>().HasBeenWatched);
            Assert.False(Cinematic.IsInCinematic);
        }
    }
}
