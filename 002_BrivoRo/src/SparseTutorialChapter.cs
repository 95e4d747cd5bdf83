/*
 * Runs one scripted tutorial chapter built around a crystal quest: a timed first try on the
 * island, building a training cloud, placing crystals, setting two rewards, training until
 * checkpoint accuracy passes a target, then retrying the quest. PlayAsync chains these steps in a
 * fixed order and awaits each until its condition holds, using the polling helpers of
 * TutorialChapter. The crystal count returned by the placement step becomes the denominator of the
 * accuracy measured during training. Initialize must run first, because it resolves the quest
 * behaviour that the first attempt and the retry both use.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Unity.UI;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Rewards.Categories;

using BrivoRo.Animo.Objects;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

[Serializable]
public class SparseTutorialChapter : TutorialChapter
{
    [DrawScriptField]
    public QuestAsset Quest;

    /// <summary>
    /// Resolved from Quest in Initialize; the as cast leaves it null when the controller returns a
    /// behaviour of another type.
    /// </summary>
    private CrystalQuestBehaviour QuestBehaviour { get; set; }

    public override void Initialize(TutorialQuestController tutorial)
    {
        // Fails early because Quest.QuestId is read on the next line and every step of the chapter
        // depends on the quest.
        if (Quest == null) throw new Exception("Quest Not Set");

        QuestBehaviour = tutorial.GetQuestBehaviour(Quest.QuestId) as CrystalQuestBehaviour;
        base.Initialize(tutorial);
    }

    [Header("First Attempt")]

    [SerializeField]
    private Dialogue IntroduceQuestDialogue;

    [SerializeField, GridPosition]
    private Vector3Int StartPosition;

    /// <summary>
    /// The first attempt ends once more than this many step changes of the island level have been
    /// seen, not when the quest finishes.
    /// </summary>
    [SerializeField]
    private int StepsForFirstAttempt;

    [SerializeField]
    private Dialogue FirstAttemptResetDialogue;

    [SerializeField]
    private Dialogue FirstAttemptEndDialogue;

    [Header("Cloud Setup")]

    [SerializeField]
    private int StartCloudGridSize = 7;

    [SerializeField]
    private Dialogue IntroduceCloudDialogue;

    /// <summary>
    /// Together with MaximumCrystalCount this gives an inclusive range: with 8 and 12, any count
    /// from 8 to 12 passes.
    /// </summary>
    [SerializeField]
    private int MinimumCrystalCount = 8;

    [SerializeField]
    private Dialogue TooFewDialogue;

    [SerializeField]
    private GameObject TooFewReminder;

    [SerializeField]
    private int MaximumCrystalCount = 12;

    [SerializeField]
    private Dialogue TooManyDialogue;

    [SerializeField]
    private GameObject TooManyReminder;

    [SerializeField]
    private Dialogue TooCloseDialogue;

    [SerializeField]
    private GameObject TooCloseReminder;

    [Header("Training")]

    [SerializeField]
    private Dialogue SetRewardsDialogue;

    [SerializeField]
    private GameObject SetRewardsReminder;

    [SerializeField]
    private Dialogue TrainingDialogue;

    /// <summary>
    /// Mirrors the latest checkpoint accuracy through OnAccuracyUpdate so it can be watched in the
    /// inspector; the chapter's logic does not read it.
    /// </summary>
    [Range(0f, 1f), SerializeField, ReadOnly]
    private float CurrentAccuracy;

    /// <summary>
    /// Training ends only when accuracy is strictly above this, so an accuracy of exactly 0.8 does
    /// not end it.
    /// </summary>
    [Range(0f, 1f), SerializeField]
    private float TargetAccuracy = 0.8f;

    /// <summary>
    /// Each entry plays once when checkpoint accuracy rises past its Accuracy threshold during
    /// training.
    /// </summary>
    public List<AccuracyGatedDialogue> AccuracyDialogues = new List<AccuracyGatedDialogue>();

    [SerializeField]
    private Dialogue AccuracyAchievedDialogue;

    [Header("Reattempt")]

    [SerializeField]
    private GameObject WakeupAnimoReminder;

    [SerializeField]
    private Dialogue ReattemptStartDialogue;

    [SerializeField]
    private Dialogue ReattemptEncouragementDialogue;

    /// <summary>
    /// These thresholds are compared against the quest's Progress during the retry, not against
    /// checkpoint accuracy.
    /// </summary>
    public List<AccuracyGatedDialogue> AttemptProgressDialogues = new List<AccuracyGatedDialogue>();

    [SerializeField]
    private Dialogue CelebrateSuccessDialogue;

    public async Task PlayAsync(CharacterBehaviour islandChar)
    {        
        await TriggerAndWaitForDialogueEndAsync(IntroduceQuestDialogue);
        await HighlightAndWaitForCharacterPositionAsync(islandChar.Character, StartPosition.ToAnimo());
        // Steps are counted on the island character's level, so the attempt advances as that level
        // steps.
        await InteractQuestFirstAttemptAsync(StepsForFirstAttempt, islandChar.Level, QuestBehaviour, FirstAttemptResetDialogue);
        await TriggerAndWaitForDialogueEndAsync(FirstAttemptEndDialogue);

        // Replaces the cloud grid with a fresh flat grid, so anything left from earlier cloud use
        // is gone before crystals are placed.
        await SetUpCloudAsync(IntroCharacter, StartCloudGridSize);
        await TriggerAndWaitForDialogueEndAsync(IntroduceCloudDialogue);

        // Kept for training, where accuracy divides collect occurrences per episode by this count.
        int crystalsPlaced = await WaitForCrystalsSetAsync();
        await TriggerAndWaitForDialogueEndAsync(SetRewardsDialogue);
        await WaitForRewardsSetAsync(islandChar.Character.CharacterId);

        // Both checkpoint bounds are null, so only accuracy above TargetAccuracy, or training
        // stopping, ends this step.
        await WaitForCheckpointAccuracyAsync(
            TrainingDialogue,
            islandChar.Character.CharacterId, 
            crystalsPlaced,
            TargetAccuracy,
            AccuracyDialogues, 
            AccuracyAchievedDialogue,
            null,
            null
        );

        // Puts the character back at the start cell's X and Z on the island and unlocks the quest
        // for the retry.
        await GoToIslandAsync(QuestBehaviour, islandChar, StartPosition.ToAnimo().XZ);

        await ReattemptQuestAsync(
            islandChar,
            QuestBehaviour,
            ReattemptStartDialogue,
            ReattemptEncouragementDialogue,
            AttemptProgressDialogues,
            WakeupAnimoReminder
        );

        // After the closing dialogue, the chapter does not finish while the character panel is
        // still showing.
        await TriggerAndWaitForDialogueEndAsync(CelebrateSuccessDialogue);
        while (AnimoUI.Instance.CharacterPanel.IsShowing) await YieldAndLogPhase("WaitForCosmeticsClose");
    }

    private async Task<int> WaitForCrystalsSetAsync()
    {
        // Accumulated seconds per problem. They are not reset when a problem clears, so each
        // dialogue plays only the first time its problem appears, and a problem that returns after
        // passing the reminder delay shows its reminder at once.
        float totalTooFewTime = 0f;
        float totalTooManyTime = 0f;
        float totalTooCloseTime = 0f;
        // Enables the editing tools so the player can place crystals.
        Tutorial.State.AreToolsEnabled = true;

        while (true)
        {
            await YieldAndLogPhase("WaitForCrystalsSet");
            // The list is rebuilt every frame and returned to the pool when the iteration's using
            // scope ends.
            using var crystalPool = PooledList<CrystalObject>.Acquire();
            foreach (var it in CloudLevel.Grid.Objects)
            {
                if (it is not CrystalObject c) continue;
                if (!it.IsOnGrid) continue;
                if (it.Grid.GetGroundMaterialAt(it.Cell) == GroundMaterials.Lava) continue; // ignore crystals in lava

                crystalPool.List.Add(c);
            }

            // Checks run in a fixed order, and the first failing one restarts the loop, so only
            // one problem is reported at a time. With 5 crystals the too-few check fails and the
            // other two are not reached. A passing check hides its own reminder.
            var tooFewTime = await CheckConditionAsync(totalTooFewTime, TooFewReminder, TooFewDialogue, crystalPool.List.Count < MinimumCrystalCount);
            if (tooFewTime != null)
            {
                totalTooFewTime = tooFewTime.Value;
                continue;
            }

            var tooManyTime = await CheckConditionAsync(totalTooManyTime, TooManyReminder, TooManyDialogue, crystalPool.List.Count > MaximumCrystalCount);
            if (tooManyTime != null)
            {
                totalTooManyTime = tooManyTime.Value;
                continue;
            }

            var tooCloseTime = await CheckConditionAsync(totalTooCloseTime, TooCloseReminder, TooCloseDialogue, AreCrystalsTooClose(crystalPool.List));
            if (tooCloseTime != null)
            {
                totalTooCloseTime = tooCloseTime.Value;
                continue;
            }

            // Reached only when all three checks pass on the same frame; the returned value is
            // that frame's count of on-grid crystals outside lava.
            Tutorial.DeactivateReminder(null);
            return crystalPool.List.Count;
        }
    }

    protected override void OnAccuracyUpdate(float accuracy)
    {
        base.OnAccuracyUpdate(accuracy);
        // Stores the value for the inspector after the base handling.
        CurrentAccuracy = accuracy;
    }

    private bool AreCrystalsTooClose(List<CrystalObject> crystals)
    {
        // While a drag is in progress the layout counts as too close, so this step cannot pass
        // mid-drag.
        if (LevelEditor.Dragger.IsDragging) return true;

        foreach (var thisCrystal in crystals)
        {
            var thisPos = thisCrystal.Transform.Position;
            foreach (var otherCrystal in crystals)
            {
                var otherPos = otherCrystal.Transform.Position;
                // Manhattan distance on X and Z. A distance of exactly 1 means side-by-side
                // neighbours, so (3,4) and (4,4) fail, while diagonal (3,4) and (4,5) give 2 and
                // pass. Each crystal is also paired with itself, giving 0, which never matches.
                var manhatDist = Mathf.Abs(thisPos.X - otherPos.X) + Mathf.Abs(thisPos.Z - otherPos.Z);
                if (manhatDist == 1) return true;
            }
        }

        return false;
    }

    private async Task WaitForRewardsSetAsync(int characterId)
    {
        var data = AnimoSystem.Database.Agents.Get(characterId);
        // The reward list is rebuilt from scratch with a large crystal-collect reward fixed in.
        // The player's choices are limited to the crystal and movement categories, to MoveAway or
        // MoveTowards, and to at most two rewards.
        data.CurrentRewards.Clear();
        data.CurrentRewards.Add(new RewardFunction
        {
            RewardAmount = RewardAmounts.Large,
            Reward = CrystalRewards.Collect
        });
        Tutorial.State.CategoryFilter = it => it is CrystalRewards || it is MovementRewards;
        Tutorial.State.InteractionFilter = it => it == MovementRewards.MoveAway || it == MovementRewards.MoveTowards;
        Tutorial.State.MaxRewardCount = 2;

        // An empty second slot for the player to fill in.
        data.CurrentRewards.Add(new RewardFunction());

        LevelEditor.GridSelection.SelectCharacter(characterId);
        Tutorial.ActivateReminder(SetRewardsReminder);
        while (true)
        {
            // Either reward may sit in slot 0 or slot 1. Collect must have a scale from 10 to 100,
            // and move-towards must have a scale of exactly 1 toward Peacefly; all bounds are
            // inclusive.
            var isReward1SetCorrectly = IsCollectRewardSetCorrectly(data, 0, 10f, 100f) || IsCollectRewardSetCorrectly(data, 1, 10f, 100f);
            var isReward2SetCorrectly = IsMoveTowardsRewardSetCorrectly(data, 0, 1f, 1f) || IsMoveTowardsRewardSetCorrectly(data, 1, 1f, 1f);
            var isRewardSetCorrectly = isReward1SetCorrectly && isReward2SetCorrectly;

            // Recomputed every frame, so training settings switch off again if the player breaks a
            // reward after setting it.
            Tutorial.State.AreTrainingSettingsEnabled = isRewardSetCorrectly;

            if (isRewardSetCorrectly)
            {
                // Cloud 0's end conditions are rewritten on every frame the rewards are right: a
                // step limit of 100 and, if the list is empty, Peacefly as a required object.
                var endConditions = LevelManager.TrainingCloud.CloudLevels[0].LevelData.EndConditions;
                endConditions.StepLimit = 100;
                if (endConditions.RequiredObjects.Count == 0) endConditions.RequiredObjects.Add(TypeIds.Peacefly);

                var session = TrainingSessionManager.Instance.GetSessionOnCloud(0);
                // The step ends only once a training session exists on cloud 0 while the rewards
                // are correct.
                if (session != null) break;
            }

            await YieldAndLogPhase("WaitForSessionCreate");
        }

        Tutorial.DeactivateReminder(SetRewardsReminder);
    }

}
