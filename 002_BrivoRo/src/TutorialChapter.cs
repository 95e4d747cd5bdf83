/*
 * Provides the shared async steps that tutorial chapters chain together: each step sets up game
 * state, then polls once per frame through YieldAndLogPhase until a condition on dialogue, quests,
 * the level manager or training holds. Initialize stores the TutorialQuestController, and steps
 * reach its reminders, highlight, skip button and State flags through Tutorial, so it must be set
 * before any step runs. The cloud accessors always refer to training cloud 0, the same cloud the
 * training steps query for sessions. The static reward checks are predicates over an agent's
 * current reward list, which chapters use to gate progress.
 */
using System.Threading.Tasks;
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Crystal;
using System.Runtime.CompilerServices;
using BrivoRo.Animo.Unity.UI;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Data.Database;


#pragma warning disable IDE0051 // Remove unused private members
public abstract class TutorialChapter
{
    public TutorialQuestController Tutorial { get; private set; }
    protected DialogueManager DialogueManager => DialogueManager.Instance;
    protected LevelEditor LevelEditor => LevelEditor.Instance;
    protected LevelManager LevelManager => LevelEditor.LevelManager;
    protected TrainingCloud TrainingCloud => LevelManager.TrainingCloud;
    protected Level IslandLevel => LevelManager.Overworld.Level;
    protected CloudLevel CloudLevel => LevelManager.TrainingCloud.CloudLevels[0];
    protected AnimoDatabase Database => AnimoSystem.Database;
    /// <summary>
    /// Half of the cloud grid size, used as its centre cell.
    /// </summary>
    protected Vec2Int CloudLevelCentre => CloudLevel.Grid.Size / 2;
    public CharacterAsset IntroCharacter => Tutorial.IntroCharacter;

    public virtual void Initialize(TutorialQuestController tutorial) => Tutorial = tutorial;

    public async Task HighlightAndWaitForCharacterPositionAsync(CharacterObject introChar, Vec3Int startPosition)
    {
        // Highlights the world position of the target cell. The character must be on the grid and
        // match the cell in X and Z only; height is ignored.
        var targetPosition = IslandLevel.View.GridToWorldPosition(startPosition, GroundCoordinateTypes.Raw);
        Tutorial.PositionHighlight.transform.position = targetPosition;
        Tutorial.PositionHighlight.SetActive(true);

        while (!introChar.IsOnGrid || introChar.Position.WithY(0) != startPosition.WithY(0))
            await YieldAndLogPhase(nameof(HighlightAndWaitForCharacterPositionAsync));

        Tutorial.PositionHighlight.SetActive(false);
    }

    public async Task WaitForQuestStartAsync(QuestBehaviour quest)
    {
        while (quest.State != QuestStates.InProgress)
            await YieldAndLogPhase(nameof(WaitForQuestStartAsync));

        Tutorial.PositionHighlight.SetActive(false);
    }

    public async Task WaitForDialogueActionAsync(PhraseActions actionTrigger)
    {
        while (true)
        {
            // Without this check the loop would wait forever on an action that no queued dialogue
            // holds, so it logs an error and returns instead.
            if (!DialogueManager.IsActionEnqueued(actionTrigger))
            {
                Debug.LogError("Waiting for Non-existent action");
                break;
            }
            if (DialogueManager.CurrentPhrase.Action == actionTrigger) break;

            await YieldAndLogPhase(nameof(WaitForDialogueActionAsync));
        }
    }

    /// <summary>
    /// Not async: it starts the dialogue and returns the wait task, which completes once the
    /// dialogue is no longer enqueued.
    /// </summary>
    public Task TriggerAndWaitForDialogueEndAsync(Dialogue dialogue)
    {
        DialogueManager.TriggerDialogue(dialogue, false);
        return WaitForDialogueEndAsync(dialogue);
    }

    public async Task WaitForDialogueEndAsync(Dialogue dialogue)
    {
        while (DialogueManager.IsDialogueEnqueued(dialogue))
            await YieldAndLogPhase(nameof(WaitForDialogueEndAsync));
    }

    public void IterateOnGrid(VoxelGrid grid, int length, Action<VoxelGrid,Vec2Int> function)
    {
        // Visits a length-by-length square centred on the grid. With centre (10,10) and length 7,
        // the offset is 3 and the cells run from 7 to 13 on both axes. An even length such as 4
        // gives an offset of 1 and cells 9 to 12, one more on the high side.
        var gridCentre = grid.Size / 2;
        var offset = (length - 1) / 2;
        var gridStart = gridCentre - new Vec2Int(offset, offset);

        for (var x = 0; x < length; x++)
        {
            for (var z = 0; z < length; z++)
            {
                var coord = gridStart + new Vec2Int(x, z);
                function(grid, coord);
            }
        }
    }

    protected async Task GoToIslandAsync(QuestBehaviour questBehaviour, CharacterBehaviour islandChar, Vec2Int startPosition)
    {
        // Unlocks the quest, puts the character at startPosition, then waits until the level
        // manager reports overworld mode.
        questBehaviour.Unlock();

        islandChar.Character.TryMoveImmediate(startPosition); // move the monster back on the island after its rewarded

        LevelManager.ReopenOverworld();
        while (LevelManager.Mode != LevelManagerModes.Overworld) await YieldAndLogPhase("GoToIsland");
    }

    protected void LoadLevel(TextAsset prebuiltLevel)
    {
        var levelJson = prebuiltLevel.text;
        var levelData = AnimoSerializer.FromJson<LevelData>(levelJson);

        var tutorialLevelGrid = levelData.SavedGrid;
        var introCharSpawned = false;

        // Iterates over a copy because removing characters changes the grid's Characters
        // collection; every character except the intro character is removed.
        foreach (var characterObject in tutorialLevelGrid.Characters.ToList())
        {
            if (characterObject.CharacterId == Tutorial.IntroCharacter.Id)
            {
                introCharSpawned = true;
                continue;
            }
            tutorialLevelGrid.RemoveFromGridImmediate(characterObject);
        }

        // A level without the intro character gets one at the grid centre; a failed placement
        // throws because later steps need that character.
        if (!introCharSpawned)
        {
            var centre = tutorialLevelGrid.Size / 2;
            var introChar = new CharacterObject(IntroCharacter.Id, IntroCharacter.HuskId);
            if (!introChar.TryAddToGridImmediate(tutorialLevelGrid, centre, false)) throw new Exception("Could not spawn a character required for tutorial");
        }

        // The parsed grid replaces cloud 0's saved grid, and the reset rebuilds the level from it.
        CloudLevel.LevelData.SavedGrid = tutorialLevelGrid;

        CloudLevel.PerformReset();
    }

    protected async Task InteractQuestFirstAttemptAsync(int maxSteps, Level level, QuestBehaviour quest, Dialogue resetDialogue)
    {
        int numSteps = 0;
        quest.Unlock();
        var hasTriggeredReset = false;
        // Counts frames on which the step count changed, not the size of the change, so several
        // steps between two frames count as one.
        int currentStepCount = level.StepCount;

        while (true)
        {
            // Only the first failure plays the reset dialogue, and it restarts the count so the
            // player gets a full maxSteps again.
            if (!hasTriggeredReset && quest.Result == QuestResults.Failed)
            {
                hasTriggeredReset = true;
                await TriggerAndWaitForDialogueEndAsync(resetDialogue);
                numSteps = 0;
            }

            if (level.StepCount != currentStepCount)
            {
                numSteps++;
                currentStepCount = level.StepCount;
            }

            // Strictly greater: with maxSteps 5 the wait ends on the sixth counted change. Quest
            // success alone does not end it.
            if (numSteps > maxSteps)
            {
                break;
            }

            await YieldAndLogPhase("WaitForFirstAttemptTimeout");
        }
    }

    protected async Task SetUpCloudAsync(CharacterAsset characterAsset, int platformSize)
    {
        var size = PrefabLibrary.Instance.CloudLevelSize.ToAnimo().XZ;
        var levelData = CloudLevel.LevelData;
        levelData.SavedGrid = VoxelGrid.CreateFlat(size, null, 0);
        var grid = levelData.SavedGrid;

        // Raises the floor to height 1 on a platformSize square at the centre of a flat grid,
        // whose size comes from the prefab library.
        IterateOnGrid(grid, platformSize, (g, i) => g.TrySetFloorHeightImmediateAt(i, 1));

        var character = new CharacterObject(characterAsset.Id, characterAsset.HuskId);

        var centre = size / 2;

        character.TryAddToGridImmediate(grid, centre, true);

        // The live level gets a copy, so later edits to it do not change the saved grid that is
        // written to the database below.
        CloudLevel.Level.SetGrid(levelData.SavedGrid.Copy());

        if (character == null) throw new Exception("Could not spawn a character required for tutorial");

        AnimoSystem.Database.Levels.Update(levelData);
        LevelManager.OpenCloud(0);

        while (LevelManager.Mode != LevelManagerModes.TrainingCloud) await YieldAndLogPhase("SetUpCloud");
    }

    protected virtual void OnAccuracyUpdate(float accuracy) { }

    protected async Task WaitForCheckpointAccuracyAsync(
        Dialogue trainingDialogue,
        int characterId,
        int crystalsPlaced,
        float targetAccuracy,
        List<AccuracyGatedDialogue> accuracyGatedDialogues,
        Dialogue accuracyAchievedDialogue,
        int? minCheckpoints = null,
        int? maxCheckpoints = null)
    {
        // The session is read once here, so it must already exist on cloud 0, which the reward
        // step waits for.
        var session = TrainingSessionManager.Instance.GetSessionOnCloud(0);
        Tutorial.State.AreTrainingSettingsEnabled = false;

        await TriggerAndWaitForDialogueEndAsync(trainingDialogue);

        while (session.State == TrainingSession.States.Created)
            await YieldAndLogPhase("WaitForTrainingStart");

        LevelEditor.GridSelection.SelectCharacter(characterId);

        // Only checkpoints whose timestamp is after the session's and differs from the last one
        // seen are counted.
        var startTime = session.Timestamp;
        var cpCount = 0;
        long lastTimestamp = 0;

        var charData = Database.Agents.Get(characterId);
        // The position of the collect-crystal reward, used to read that reward's occurrences from
        // each checkpoint.
        var functionIndex = charData.CurrentRewards.FindIndex(it => it.Reward is CollectCrystalReward);

        var lastKnownAccuracy = 0f;

        while (true)
        {
            await YieldAndLogPhase("WaitForAccuracy");
            if (session.State != TrainingSession.States.Training)
            {
                Debug.LogError("Training stopped unexpectedly");
                break;
            }

            var timestamp = charData.SelectedCheckpointTimestamp;

            if (timestamp <= startTime) continue;
            if (timestamp == lastTimestamp) continue;
            cpCount++;

            lastTimestamp = timestamp;
            var checkpoint = Database.Checkpoints.Get(charData.Id, timestamp);

            var occurrences = checkpoint.OccurrencesByIndex[functionIndex];

            var episodes = checkpoint.Episodes.Length;
            var occurrencesPerEpisode = episodes == 0 ? 0 : (float)occurrences / episodes;
            // Accuracy is collects per episode divided by crystals placed. For example, 40
            // occurrences over 5 episodes is 8 per episode, and with 10 crystals that gives 0.8.
            // Zero episodes or zero crystals yield 0.
            var currentAccuracy = crystalsPlaced == 0 ? 0 : occurrencesPerEpisode / crystalsPlaced;

            OnAccuracyUpdate(currentAccuracy);

            // Thresholds play only on a rise and only if crossed since the highest accuracy seen
            // so far, so each one plays at most once even if accuracy dips and climbs again.
            if (currentAccuracy > lastKnownAccuracy)
            {
                foreach (var accDialogue in accuracyGatedDialogues)
                {
                    if (lastKnownAccuracy < accDialogue.Accuracy && currentAccuracy >= accDialogue.Accuracy)
                    {
                        await TriggerAndWaitForDialogueEndAsync(accDialogue.Dialogue);

                        while (AnimoUI.Instance.IsPanelOpen)
                            await YieldAndLogPhase("Panel Open, No Accuracy");
                    }
                }

                lastKnownAccuracy = currentAccuracy;
            }

            if (AnimoUI.Instance.IsPanelOpen)
                await YieldAndLogPhase("Panel Open, No Accuracy");

            // With null bounds the lifted comparisons are false, so no minimum or maximum
            // checkpoint count applies and only accuracy strictly above the target ends the loop.
            if (cpCount < minCheckpoints) continue;
            if (currentAccuracy > targetAccuracy || cpCount >= maxCheckpoints) break;
        }

        // Training on the cloud is stopped before the closing dialogue, including when the loop
        // ended because training stopped.
        CloudLevel.Stop();

        await TriggerAndWaitForDialogueEndAsync(accuracyAchievedDialogue);

    }

    protected async Task ReattemptQuestAsync(
        CharacterBehaviour introChar,
        QuestBehaviour quest,
        Dialogue startDialogue,
        Dialogue resetEncouragement,
        List<AccuracyGatedDialogue> accuracyGatedDialogues,
        GameObject wakeUpReminder,
        int? maxAttempts = 4)
    {
        await TriggerAndWaitForDialogueEndAsync(startDialogue);

        var didEncourage = false;
        var progress = 0f;
        var initialAttempts = quest.QuestAsset.Attempts;

        // Shows the wake-up reminder until the character is awake; the quest loop does not start
        // before then.
        while (introChar.IsAsleep)
        {
            wakeUpReminder.SetActive(true);
            await YieldAndLogPhase("Waiting for Wake Up.");
        }
        wakeUpReminder.SetActive(false);
        while (quest.Result != QuestResults.Complete)
        {
            // Runs on the first pass only: encouragement plays if the quest has already failed or
            // the character is helpless at that moment, and never later.
            if (!didEncourage)
            {
                var needsReset = quest.Result == QuestResults.Failed || introChar.IsHelpless;

                if (needsReset) await TriggerAndWaitForDialogueEndAsync(resetEncouragement);
                didEncourage = true;
            }

            if (quest.Progress > progress)
            {
                foreach (var dialogue in accuracyGatedDialogues)
                {
                    // Only thresholds crossed since the last rise play, so a dialogue whose
                    // threshold equals the progress already reached does not replay.
                    if (dialogue.Accuracy > progress && dialogue.Accuracy <= quest.Progress)
                        await TriggerAndWaitForDialogueEndAsync(dialogue.Dialogue);
                }

                progress = quest.Progress;
            }

            // Attempts are counted from the chapter's start. With 2 attempts before and 7 now, the
            // difference of 5 exceeds the default of 4 and the skip button shows; a null
            // maxAttempts keeps the button hidden.
            var attempts = quest.QuestAsset.Attempts - initialAttempts;
            Tutorial.SkipButton.gameObject.SetActive(attempts > maxAttempts);

            if (Tutorial.WasSkipButtonClicked())
            {
                // Skipping still grants the quest's cosmetic, then leaves the loop without the
                // quest being completed.
                CommonSaveData.SetCosmeticUnlocked(quest.Options.UnlockedCosmetic.CosmeticId, true);
                break;
            }

            await YieldAndLogPhase("WaitForQuestComplete");
        }

        Tutorial.SkipButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns null when the condition is false, hiding the reminder; otherwise it returns the time
    /// in state plus this frame's delta. A time of zero means the condition has just begun, so the
    /// dialogue plays; the reminder appears once the time passes the controller's delay.
    /// </summary>
    protected async Task<float?> CheckConditionAsync(float timeInState, GameObject reminder, Dialogue initialDialogue, bool condition)
    {
        if (condition)
        {
            if (timeInState == 0)
            {
                await TriggerAndWaitForDialogueEndAsync(initialDialogue);
            }
            if (timeInState > Tutorial.ReminderDelaySecs)
            {
                Tutorial.ActivateReminder(reminder);
            }

            timeInState += Time.deltaTime;
            return timeInState;
        }

        Tutorial.DeactivateReminder(reminder);
        return null;
    }

    /// <summary>
    /// Bounds are inclusive and by default accept any scale; an index past the end of the list or a
    /// null entry fails.
    /// </summary>
    protected static bool IsCollectRewardSetCorrectly(AgentData data, int index, float minScale = 0, float maxScale = float.PositiveInfinity) =>
            data.CurrentRewards.Count > index
            && data.CurrentRewards[index] != null
            && data.CurrentRewards[index].Reward is CollectCrystalReward
            && data.CurrentRewards[index].Scale >= minScale
            && data.CurrentRewards[index].Scale <= maxScale;

    protected static bool IsMoveTowardsRewardSetCorrectly(AgentData data, int index, float minScale, float maxScale)
    {
        if (data.CurrentRewards.Count <= index) return false;

        var reward = data.CurrentRewards[index];
        // Requires MoveTowards aimed at the Peacefly object type with a scale inside the inclusive
        // range.
        return reward.Reward == MovementRewards.MoveTowards
            && reward.Scale >= minScale
            && reward.Scale <= maxScale
            && reward.Target?.ObjectTypeTarget == TypeIds.Peacefly;
    }

    protected static bool IsFearWaterSetCorrectly(AgentData data, int index, float minScale, float maxScale)
    {
        if (data.CurrentRewards.Count <= index) return false;
        var reward = data.CurrentRewards[index];
        if (reward == null) return false;

        // Requires the Become state reward targeting InDanger with a scale inside the inclusive
        // range.
        return reward.Reward == StateRewards.Become
            && reward.Scale >= minScale
            && reward.Scale <= maxScale
            && reward.Target?.StateTarget == CharacterObject.States.InDanger;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected virtual UnityYieldAwaitable YieldAndLogPhase(string debugPhase) => Tutorial.YieldAndLogPhase(debugPhase);

}
