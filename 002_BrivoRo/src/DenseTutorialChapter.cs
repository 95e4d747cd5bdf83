/*
 * Runs one tutorial chapter as a single awaited sequence: a guided first attempt at a crystal
 * quest, a training cloud that is grown and filled with crystals, reward setup, training until a
 * target accuracy, and a reattempt on the island. PlayAsync sets the order of the stages.
 * IntroduceCloudAsync builds the cloud in step with dialogue phrase actions and returns how many
 * crystals it holds, and that count feeds the accuracy checkpoint. Initialize must set
 * QuestBehaviour before PlayAsync runs. Loops on UI state poll through YieldAndLogPhase until the
 * player closes a panel or sets a reward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class DenseTutorialChapter : TutorialChapter
{
    [DrawScriptField] public QuestAsset Quest;

    [Header("First Attempt"), SerializeField] private GameObject CameraControlsReminder;
    [SerializeField] private Dialogue IntroduceQuestDialogue;
    [SerializeField] private int StepsForFirstAttempt;
    [SerializeField] private Dialogue FirstAttemptResetDialogue;
    [SerializeField] private Dialogue FirstAttemptEndDialogue;

    /// <summary>
    /// Size passed to SetUpCloudAsync for the cloud's first layout.
    /// </summary>
    [SerializeField] private int StartCloudGridSize = 3;
    
    [Header("Cloud Setup"), SerializeField] private Dialogue IntroduceCloudDialogue;
    /// <summary>
    /// Covers both the floor that is raised in the expand step and the area searched for random
    /// crystal spots.
    /// </summary>
    [SerializeField] private int GrownCloudGridSize = 7;
    /// <summary>
    /// FormerlySerializedAs lets assets saved under the old field name keep their chosen placement.
    /// </summary>
    [FormerlySerializedAs("crystalPlacement"), Header("Crystal Spawning")]
    [SerializeField] private CrystalPlacements CrystalPlacement = CrystalPlacements.PrebuiltLevel;
    /// <summary>
    /// Used only by the Square placement.
    /// </summary>
    [SerializeField] private int CrystalSquareSize = 5;
    /// <summary>
    /// Upper limit for Random placement; fewer crystals are placed when fewer cells are free.
    /// </summary>
    [SerializeField] private int CrystalRandomCount = 12;
    [SerializeField] private TextAsset CrystalPrebuiltLevel;

    [Header("Training"), SerializeField] private Dialogue TrainingDialogue;
    [SerializeField] private GameObject       SetRewardsReminder;
    [Range(0,1)][SerializeField] private float TargetAccuracy = .8f;
    /// <summary>
    /// Mirrors the latest value from OnAccuracyUpdate so it can be watched in the inspector.
    /// </summary>
    [Range(0,1)][SerializeField, ReadOnly] private float CurrentAccuracy = 0f;

    public List<AccuracyGatedDialogue> AccuracyDialogues = new();
    [SerializeField] private Dialogue AccuracyAchievedDialogue;
    [SerializeField] private Dialogue ReturnToIslandDialogue;

    [Header("Reattempt"), SerializeField] private GameObject WakeupAnimoReminder;
    [SerializeField] private Dialogue ReattemptStartDialogue;
    public List<AccuracyGatedDialogue> AttemptProgressDialogues = new();
    [SerializeField] private Dialogue ReattemptEncouragementDialogue;
    [SerializeField] private Dialogue CelebrateSuccessDialogue;
    
    
    private CrystalQuestBehaviour QuestBehaviour { get; set; }

    /// <summary>
    /// A missing Quest throws here. A quest behaviour that is not a CrystalQuestBehaviour makes the
    /// cast throw before base initialization runs.
    /// </summary>
    public override void Initialize(TutorialQuestController tutorial)
    {
        if(Quest == null) throw new Exception("Quest Not Set");
        QuestBehaviour = (CrystalQuestBehaviour)tutorial.GetQuestBehaviour(Quest.QuestId);
        base.Initialize(tutorial);
    }
    
    public async Task PlayAsync(CharacterBehaviour islandChar)
    {
        await TriggerAndWaitForDialogueEndAsync(IntroduceQuestDialogue);
        Tutorial.ActivateReminder(CameraControlsReminder);
        // Captured before the quest is unlocked and played, so the later return to the island uses
        // the first marker's starting cell.
        var startPos = QuestBehaviour.Markers[0].GridObject.Position;
        QuestBehaviour.Unlock();
        await WaitForQuestStartAsync(QuestBehaviour);
        await InteractQuestFirstAttemptAsync(StepsForFirstAttempt, islandChar.Level, QuestBehaviour, FirstAttemptResetDialogue);
        Tutorial.DeactivateReminder(CameraControlsReminder);
        await TriggerAndWaitForDialogueEndAsync(FirstAttemptEndDialogue);
        
        await SetUpCloudAsync(IntroCharacter, StartCloudGridSize);
        
        var ovr = AudioManager.Instance?.Override;
        // The null-conditional guards against a missing AudioManager, so the cancel is skipped
        // when no override or manager exists.
        if (ovr != null) AudioManager.CancelOverride(ovr);
        
        // The crystal count is passed on as the number the accuracy checkpoint measures against.
        var crystalsPlaced = await IntroduceCloudAsync();

        await RewardsSetAsync(islandChar.Character.CharacterId);
        UIState.Instance.IsTrainingGraphEnabled = true;
        await WaitForCheckpointAccuracyAsync(TrainingDialogue, islandChar.Character.CharacterId, crystalsPlaced, TargetAccuracy, AccuracyDialogues, AccuracyAchievedDialogue);
        
        
        // The name field stays highlighted only while the character panel is open, and the loop
        // polls each frame until the panel closes.
        AnimoUI.Instance.CharacterPanel.NameField.SetHighlight(true);
        while (AnimoUI.Instance.CharacterPanel.IsShowing) await YieldAndLogPhase("Waiting for Panel.");
        AnimoUI.Instance.CharacterPanel.NameField.SetHighlight(false);
        await TriggerAndWaitForDialogueEndAsync(ReturnToIslandDialogue);
        // The character is sent back to the island two Vec2Int.Right steps from the quest's
        // original start position.
        await GoToIslandAsync(QuestBehaviour, islandChar, startPos.XZ + Vec2Int.Right * 2);
        await ReattemptQuestAsync(islandChar, QuestBehaviour, ReattemptStartDialogue, ReattemptEncouragementDialogue, AttemptProgressDialogues, WakeupAnimoReminder, 4);
        await TriggerAndWaitForDialogueEndAsync(CelebrateSuccessDialogue);
        while(AnimoUI.Instance.CharacterPanel.IsShowing) await YieldAndLogPhase("Waiting for Panel.");
    }
    
    private async Task<int> IntroduceCloudAsync()
    {
        int count;
        // The dialogue keeps running while the cloud is changed in response to each phrase action
        // in turn: play, expand, then place crystals.
        DialogueManager.TriggerDialogue(IntroduceCloudDialogue, false);
        await WaitForDialogueActionAsync(PhraseActions.Dense_PlayCloud);
        CloudLevel.PlayWithoutTraining();
        
        await WaitForDialogueActionAsync(PhraseActions.Dense_ExpandCloud);
        CloudLevel.Level.Pause();
        // Each edit is made on a paused, reset cloud, and the level is saved before play resumes.
        CloudLevel.PerformReset();
        // Raises the floor to height 2 across a grid of GrownCloudGridSize, for example 7 by 7
        // with the default value.
        IterateOnGrid(CloudLevel.Grid, GrownCloudGridSize, (grid, i) => grid.TrySetFloorHeightImmediateAt(i, 2));
        CloudLevel.SaveLevel();
        CloudLevel.PlayWithoutTraining();
        
        await WaitForDialogueActionAsync(PhraseActions.Dense_PlaceCrystals);
        CloudLevel.Level.Pause();
        CloudLevel.PerformReset();
        // Every case assigns count or throws, so count is always set when it is returned.
        switch (CrystalPlacement)
        {
            case CrystalPlacements.Square:
                count = 0;
                IterateOnGrid(CloudLevel.Grid, CrystalSquareSize, (grid, i) => 
                {
                    // Cells that hold a character are skipped, and only placements that return an
                    // object are counted.
                    if (grid.GetObjectAt<CharacterObject>(i) != null) return;
                    if (grid.PlaceOnImmediate<CrystalObject>(i) != null) count++;
                });
                break;
            case CrystalPlacements.Random:
                count = 0;
                var locations = new List<Vec2Int>();
                IterateOnGrid(CloudLevel.Grid, GrownCloudGridSize, (grid, i) =>
                {
                    if (grid.GetObjectAt<CharacterObject>(i) != null) return;
                    if (grid.CanPlace(TypeIds.Crystal, i)) locations.Add(i);
                });

                // With CrystalRandomCount 12 and 30 free cells, 12 are picked; with 8 free cells,
                // all 8 are used.
                var total = Mathf.Min(CrystalRandomCount, locations.Count);
                // Ordering by a fresh random key for each cell shuffles the candidates before the
                // first total are taken.
                foreach (var i in locations.OrderBy(_ => UnityEngine.Random.Range(0f,1f)).Take(total))
                    if (CloudLevel.Grid.PlaceOnImmediate<CrystalObject>(i) != null) count++; 
                break;
            case CrystalPlacements.PrebuiltLevel:
                LoadLevel(CrystalPrebuiltLevel);
                count = 0;
                // The prebuilt layout sets its own crystals, so they are counted from the grid's
                // objects after loading.
                foreach (var it in CloudLevel.Grid.Objects)
                    if (it.TypeId == TypeIds.Crystal) count++;
                break;
            default: throw new ArgumentOutOfRangeException();
        }
        CloudLevel.SaveLevel();
        CloudLevel.PlayWithoutTraining();
        await WaitForDialogueEndAsync(IntroduceCloudDialogue);
        CloudLevel.Level.Pause();
        // Once the dialogue ends, the cloud is paused and reset so training starts from the saved
        // layout.
        CloudLevel.PerformReset();
        return count;
    }
    
    protected override void OnAccuracyUpdate(float accuracy)
    {
        base.OnAccuracyUpdate(accuracy);
        // Kept only for display here; the base class does the real handling first.
        CurrentAccuracy = accuracy;
    }
    
    private async Task RewardsSetAsync(int characterId)
    {
        var data = AnimoSystem.Database.Agents.Get(characterId);
        // Rewards are cleared and the UI is limited to a single positive crystal reward, so the
        // player can set just the reward the check expects.
        data.CurrentRewards.Clear();
        Tutorial.State.CategoryFilter = it => it is CrystalRewards;
        Tutorial.State.MaxRewardCount = 1;
        Tutorial.State.AmountFilter = it => (int)it > 0;
        LevelEditor.GridSelection.SelectCharacter(characterId);
        Tutorial.ActivateReminder(SetRewardsReminder);
        while (true)
        {
            // Rechecked on every pass, so training settings and the play button highlight follow
            // the reward as the player edits it.
            var isRewardSetCorrectly = IsCollectRewardSetCorrectly(data, 0);
            Tutorial.State.AreTrainingSettingsEnabled = isRewardSetCorrectly;
            AnimoUI.Instance.TrainingSettingsBar.PlayPauseButton.SetHighlight(isRewardSetCorrectly);
            if (isRewardSetCorrectly)
            {
                var endConditions = LevelManager.TrainingCloud.CloudLevels[0].LevelData.EndConditions;
                // These writes repeat on every correct pass. The crystal requirement is added only
                // when the list is empty, so it is never duplicated.
                endConditions.StepLimit = 100;
                if (endConditions.RequiredObjects.Count <= 0) 
                    endConditions.RequiredObjects.Add(TypeIds.Crystal);
                AnimoUI.Instance.AgentSessionPanel.RewardList.RewardElements[0]
                    .AddButton.SetHighlight(false);

                var session = TrainingSessionManager.Instance.GetSessionOnCloud(0);
                // The loop ends only when the reward is correct and a training session exists on
                // cloud 0.
                if (session != null) break;
            }
            else
            {
                AnimoUI.Instance.AgentSessionPanel.RewardList.RewardElements[0]
                    .AddButton.SetHighlight(true);
            }
            await YieldAndLogPhase("WaitForSessionCreate");
        }
        Tutorial.DeactivateReminder(SetRewardsReminder);
    }
    
    /// <summary>
    /// Picks the crystal layout in IntroduceCloudAsync. Unity stores enum fields as integers, so
    /// reordering members would change what saved assets select.
    /// </summary>
    private enum CrystalPlacements
    {
        Square,
        Random,
        PrebuiltLevel,
    }
}
