/*
 * Runs the crystal-quest tutorial chapter as one awaited sequence: PlayAsync walks the player
 * through a failed first attempt, building a training cloud, setting rewards, training to a target
 * accuracy and re-running the quest on the island. WaitForTilesSetAsync re-measures the cloud
 * every frame through GetTraversableTiles and IsAnyCrystalPairTooClose, stores the results in the
 * read-only State fields, and blocks until every layout check passes. WaitForRewardsSetAsync then
 * narrows the reward editor and waits for a training session on cloud 0. Initialize must run
 * before PlayAsync because it resolves QuestBehaviour.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

[Serializable]
public class FjordTutorialChapter : TutorialChapter
{
    [Header("Cloud Setup")]
    [SerializeField]
    private int StartCloudGridSize = 3;

    [DrawScriptField]
    public QuestAsset Quest;

    [Header("Building")]
    [SerializeField]
    private float TimeBeforeShowingDoItButton = 30f;

    [SerializeField]
    private int MinimumTilesPlaced = 25;

    [SerializeField]
    private int MinimumStraitTilesPlaced = 8;

    [Header("Crystals")]
    [SerializeField]
    private int MinimumCrystalCount = 8;

    [SerializeField]
    private int MaximumCrystalCount = 12;

    [Range(0f, 1f)]
    [SerializeField]
    private float TargetAccuracy = 0.8f;

    public List<AccuracyGatedDialogue> AccuracyDialogues = new List<AccuracyGatedDialogue>();

    /// <summary>
    /// Written into the first cloud level's end conditions as its step limit once rewards are set.
    /// </summary>
    [SerializeField]
    private int MaxStepCount = 200;

    [SerializeField]
    private int MinCheckpointsBeforeSkipping = 8;

    [SerializeField]
    private int MaxCheckpointsBeforeSkipping = 30;

    [SerializeField]
    private int MaxReattempts = 4;

    public List<AccuracyGatedDialogue> AttemptProgressDialogues = new List<AccuracyGatedDialogue>();

    private CrystalQuestBehaviour QuestBehaviour { get; set; }

    [Header("First Attempt")]
    [SerializeField]
    private Dialogue IntroduceQuestDialogue;

    [SerializeField]
    private int StepsForFirstAttempt;

    [SerializeField]
    private Dialogue FirstAttemptResetDialogue;

    [SerializeField]
    private Dialogue FirstAttemptEndDialogue;

    [SerializeField]
    private Dialogue IntroduceCloudDialogue;

    [SerializeField]
    private TextAsset PrebuiltLevel;

    [SerializeField]
    private Dialogue TooSmallDialogue;

    [SerializeField]
    private GameObject TooSmallReminder;

    [SerializeField]
    private Dialogue NotEnoughHolesDialogue;

    [SerializeField]
    private GameObject NotEnoughHolesReminder;

    [SerializeField]
    private Dialogue HasLedgesDialogue;

    [SerializeField]
    private GameObject HasLedgesReminder;

    [SerializeField]
    private Dialogue TooFewDialogue;

    [SerializeField]
    private GameObject TooFewReminder;

    [SerializeField]
    private Dialogue TooManyDialogue;

    [SerializeField]
    private GameObject TooManyReminder;

    [SerializeField]
    private Dialogue TooCloseDialogue;

    [SerializeField]
    private GameObject TooCloseReminder;

    [Header("State")]
    [SerializeField, ReadOnly]
    private int TileCount;

    [SerializeField, ReadOnly]
    private int StraitCount;

    [SerializeField, ReadOnly]
    private bool HasLedges;

    [SerializeField, ReadOnly]
    private int CrystalCount;

    [SerializeField, ReadOnly]
    private bool AreCrystalsTouching;

    [Header("Training")]
    [SerializeField]
    private Dialogue SetRewardsDialogue;

    [SerializeField]
    private GameObject SetRewardsReminder;

    [SerializeField]
    private Dialogue TrainingDialogue;

    [Range(0f, 1f)]
    [SerializeField, ReadOnly]
    private float CurrentAccuracy;

    [SerializeField]
    private Dialogue AccuracyAchievedDialogue;

    [Header("Reattempt")]
    [SerializeField]
    private GameObject WakeupAnimoReminder;

    [SerializeField]
    private Dialogue ReattemptStartDialogue;

    [SerializeField]
    private Dialogue ReattemptEncouragementDialogue;

    [SerializeField]
    private Dialogue CelebrateSuccessDialogue;

    /// <summary>
    /// Maps each cell reached from the cloud centre to its step distance from it; cleared before
    /// every flood fill because GetTraversableTiles adds the root with Add, which throws on a
    /// duplicate key.
    /// </summary>
    private readonly Dictionary<Vec2Int, int> _traversableTileCache = new Dictionary<Vec2Int, int>();

    /// <summary>
    /// Indexed by how many of a tile's neighbours have a floor, so five slots cover counts 0 to 4;
    /// entry i is the number of reachable tiles with i such neighbours.
    /// </summary>
    private readonly int[] _adjCounts = new int[5];

    public override void Initialize(TutorialQuestController tutorial)
    {
        if (Quest == null)
            throw new Exception("Quest Not Set");

        // The as cast leaves QuestBehaviour null if the quest's behaviour is of another type.
        QuestBehaviour = tutorial.GetQuestBehaviour(Quest.QuestId) as CrystalQuestBehaviour;
        base.Initialize(tutorial);
    }

    public async Task PlayAsync(CharacterBehaviour islandChar)
    {
        // Read before any attempt so GoToIslandAsync later sends the character back to where the
        // first marker sat at the start.
        var startPos = QuestBehaviour.Markers[0].GridObject.Position;

        await TriggerAndWaitForDialogueEndAsync(IntroduceQuestDialogue);

        QuestBehaviour.Unlock();

        await WaitForQuestStartAsync(QuestBehaviour);

        await InteractQuestFirstAttemptAsync(StepsForFirstAttempt, islandChar.Level, QuestBehaviour, FirstAttemptResetDialogue);

        await TriggerAndWaitForDialogueEndAsync(FirstAttemptEndDialogue);

        await SetUpCloudAsync(IntroCharacter, StartCloudGridSize);

        await TriggerAndWaitForDialogueEndAsync(IntroduceCloudDialogue);

        // Tools are enabled only for the building phase and disabled again once the layout passes.
        Tutorial.State.AreToolsEnabled = true;

        // The returned crystal count is passed on to the accuracy phase.
        var crystalsPlaced = await WaitForTilesSetAsync();

        AnimoUI.Instance.SetBar(Bars.Character);

        // The Select tool is set before tools are disabled, so reward setup starts with selection
        // rather than a building tool.
        LevelEditor.SetTool(LevelEditorTools.Select);
        
        Tutorial.State.AreToolsEnabled = false;

        await TriggerAndWaitForDialogueEndAsync(SetRewardsDialogue);

        await WaitForRewardsSetAsync(islandChar.Character.CharacterId);

        await WaitForCheckpointAccuracyAsync(
            TrainingDialogue, 
            islandChar.Character.CharacterId,
            crystalsPlaced, 
            TargetAccuracy, 
            AccuracyDialogues,
            AccuracyAchievedDialogue,
            MinCheckpointsBeforeSkipping,
            MaxCheckpointsBeforeSkipping
        );

        await GoToIslandAsync(QuestBehaviour, islandChar, startPos.XZ);

        await ReattemptQuestAsync(
            islandChar, 
            QuestBehaviour, 
            ReattemptStartDialogue, 
            ReattemptEncouragementDialogue, 
            AttemptProgressDialogues, 
            WakeupAnimoReminder,
            MaxReattempts
        );

        await TriggerAndWaitForDialogueEndAsync(CelebrateSuccessDialogue);

        // animo tool specific logic
        while (AnimoUI.Instance.CharacterPanel.IsShowing)
            await YieldAndLogPhase("WaitForCosmeticsClose");
    }

    private async Task<int> WaitForTilesSetAsync()
    {
        // One running total per check, each fed back into CheckConditionAsync; a non-null result
        // from it replaces the total for that check.
        float totalTooSmallTime = 0;
        float totalNotEnoughHolesTime = 0;
        float totalHasLedgesTime = 0;
        float totalTooFewTime = 0;
        float totalTooManyTime = 0;
        float totalTooCloseTime = 0;

        var startTime = Time.realtimeSinceStartup;

        while (true)
        {
            // do it for me button
            Tutorial.DoItForMeButton.gameObject.SetActive(Time.realtimeSinceStartup - startTime > TimeBeforeShowingDoItButton);
            // The prebuilt level is measured by the same checks after the yield below, like a
            // hand-built one.
            if (Tutorial.WasDoItForMeButtonClicked())
                LoadLevel(PrebuiltLevel);

            // Yielding first lets a frame of edits land before measuring and keeps the loop from
            // spinning within one frame.
            await YieldAndLogPhase("WaitForTilesSet");

            _traversableTileCache.Clear();

            TileCount = GetTraversableTiles(CloudLevel.Grid, CloudLevelCentre, _traversableTileCache, _adjCounts, out HasLedges);

            // Tiles with one or two floor neighbours count as straits. Example: a line of three
            // tiles with the centre in the middle gives the middle tile 2 and each end 1, so
            // StraitCount is 3.
            StraitCount = _adjCounts[1] + _adjCounts[2];

            var tooSmall = TileCount < MinimumTilesPlaced;

            var notEnoughStraits = StraitCount < MinimumStraitTilesPlaced;

            // The using declaration releases the pooled list at the end of each loop pass,
            // including on continue.
            using var crystalPool = PooledList<CrystalObject>.Acquire();

            foreach (var item in CloudLevel.Grid.Objects)
            {
                if (item is not CrystalObject crystal)
                    continue;

                // Only crystals placed on the grid and standing on a tile reachable from the
                // centre are counted; crystals beyond a ledge are ignored.
                if (!crystal.IsOnGrid || !_traversableTileCache.ContainsKey(crystal.Cell))
                    continue;
                
                crystalPool.List.Add(crystal);
            }

            CrystalCount = crystalPool.List.Count;

            AreCrystalsTouching = IsAnyCrystalPairTooClose(crystalPool.List);

            // Checks run in a fixed priority order and the first one that holds ends the pass with
            // continue, so only one reminder is handled per frame. Ledges are flagged only while
            // they also leave the cloud too small or short of straits.
            var hasLedgesTime = await CheckConditionAsync(
                totalHasLedgesTime,
                HasLedgesReminder,
                HasLedgesDialogue,
                (HasLedges && (tooSmall || notEnoughStraits))
            );
            if (hasLedgesTime.HasValue)
            {
                totalHasLedgesTime = hasLedgesTime.Value;
                // Terrain failures highlight the Terrain tool button and clear the others; too few
                // crystals highlights the Item tool instead.
                foreach (var toolButton in AnimoUI.Instance.ToolBar.ToolButtons)
                    toolButton.SetHighlight(toolButton.Tool == LevelEditorTools.Terrain);
                continue;
            }

            var tooSmallTime = await CheckConditionAsync(
                totalTooSmallTime,
                TooSmallReminder,
                TooSmallDialogue,
                tooSmall
            );
            if (tooSmallTime.HasValue)
            {
                totalTooSmallTime = tooSmallTime.Value;
                foreach (var toolButton in AnimoUI.Instance.ToolBar.ToolButtons)
                    toolButton.SetHighlight(toolButton.Tool == LevelEditorTools.Terrain);
                continue;
            }

            var notEnoughHolesTime = await CheckConditionAsync(
                totalNotEnoughHolesTime,
                NotEnoughHolesReminder,
                NotEnoughHolesDialogue,
                notEnoughStraits
            );
            if (notEnoughHolesTime.HasValue)
            {
                totalNotEnoughHolesTime = notEnoughHolesTime.Value;
                foreach (var toolButton in AnimoUI.Instance.ToolBar.ToolButtons)
                    toolButton.SetHighlight(toolButton.Tool == LevelEditorTools.Terrain);
                continue;
            }

            var tooFewTime = await CheckConditionAsync(
                totalTooFewTime,
                TooFewReminder,
                TooFewDialogue,
                CrystalCount < MinimumCrystalCount
            );
            if (tooFewTime.HasValue)
            {
                totalTooFewTime = tooFewTime.Value;
                foreach (var toolButton in AnimoUI.Instance.ToolBar.ToolButtons)
                    toolButton.SetHighlight(toolButton.Tool == LevelEditorTools.Item);
                continue;
            }

            var tooManyTime = await CheckConditionAsync(
                totalTooManyTime,
                TooManyReminder,
                TooManyDialogue,
                CrystalCount > MaximumCrystalCount
            );
            // Too many and too close leave the tool highlights as they were.
            if (tooManyTime.HasValue)
            {
                totalTooManyTime = tooManyTime.Value;
                continue;
            }

            var tooCloseTime = await CheckConditionAsync(
                totalTooCloseTime,
                TooCloseReminder,
                TooCloseDialogue,
                AreCrystalsTouching
            );
            if (tooCloseTime.HasValue)
            {
                totalTooCloseTime = tooCloseTime.Value;
                continue;
            }

            // Reaching here means every check passed, so the reminder is cleared with a null
            // argument and the button hidden before returning.
            Tutorial.DeactivateReminder(null);
            Tutorial.DoItForMeButton.gameObject.SetActive(false);
            return CrystalCount;
        }
    }

    protected override void OnAccuracyUpdate(float accuracy)
    {
        // Mirrors the accuracy into the read-only Training field for inspection.
        CurrentAccuracy = accuracy;
    }

    private async Task WaitForRewardsSetAsync(int characterId)
    {
        var data = AnimoSystem.Database.Agents.Get(characterId);

        // Existing rewards are wiped and replaced with a single crystal-collect reward.
        data.CurrentRewards.Clear();

        data.CurrentRewards.Add(
            new RewardFunction
            {
                RewardAmount = RewardAmounts.Huge,
                Reward = CrystalRewards.Collect
            }
        );

        // These filters limit the reward editor to the state and crystal categories, to the Become
        // and Collect interactions, and to state targets of Water only; at most two rewards may be
        // set.
        Tutorial.State.CategoryFilter = it =>(it is StateRewards) || (it is CrystalRewards);
        Tutorial.State.InteractionFilter = it => (it == StateRewards.Become) || (it == CrystalRewards.Collect);
        Tutorial.State.TargetFilter = it => (it.Type != RewardTargetTypes.State) || (it.StateTarget == CharacterObject.States.Water);
        Tutorial.State.MaxRewardCount = 2;

        LevelEditor.GridSelection.SelectCharacter(characterId);
        Tutorial.ActivateReminder(SetRewardsReminder);

        while (true)
        {
            // Each reward may sit in slot 0 or 1, so the order the player adds them in does not
            // matter; the collect reward is checked with bounds 10 and 100, the water one with -10
            // and -1.
            var isReward1SetCorrectly = IsCollectRewardSetCorrectly(data, 0, 10f, 100f) || IsCollectRewardSetCorrectly(data, 1, 10f, 100f);

            var isReward2SetCorrectly = IsFearWaterSetCorrectly(data, 0, -10f, -1f) || IsFearWaterSetCorrectly(data, 1, -10f, -1f);

            // An Add button is highlighted while the reward it stands for is still missing.
            AnimoUI.Instance.AgentSessionPanel.RewardList.RewardElements[0].AddButton.SetHighlight(!isReward1SetCorrectly);
            AnimoUI.Instance.AgentSessionPanel.RewardList.RewardElements[1].AddButton.SetHighlight(!isReward2SetCorrectly);

            var isRewardSetCorrectly = isReward1SetCorrectly && isReward2SetCorrectly;

            AnimoUI.Instance.TrainingSettingsBar.PlayPauseButton.SetHighlight(isRewardSetCorrectly);
            Tutorial.State.AreTrainingSettingsEnabled = isRewardSetCorrectly;

            if (isRewardSetCorrectly)
            {
                // End conditions are rewritten every frame while waiting: the step limit is set to
                // MaxStepCount and a Reward requirement is added only if the list is empty, so
                // existing requirements stay.
                var endConditions = LevelManager.TrainingCloud.CloudLevels[0].LevelData.EndConditions;

                endConditions.StepLimit = MaxStepCount;

                if (endConditions.RequiredObjects.Count <= 0)
                    endConditions.RequiredObjects.Add(TypeIds.Reward);

                // The loop ends only once a training session exists on cloud 0 on a frame where
                // both rewards are correct.
                var session = TrainingSessionManager.Instance.GetSessionOnCloud(0);

                if (session != null)
                    break;
            }

            await YieldAndLogPhase("WaitForSessionCreate");
        }

        Tutorial.DeactivateReminder(SetRewardsReminder);
    }

    private bool IsAnyCrystalPairTooClose(List<CrystalObject> crystals)
    {
        // A drag in progress counts as too close, so the layout cannot pass mid-drag.
        if (LevelEditor.Dragger.IsDragging)
            return true;

        // Every ordered pair is compared, including each crystal with itself, which gives distance
        // 0 and never matches. Distance is Manhattan on X and Z: (2,3) and (3,3) give 1 and fail,
        // while diagonal (2,3) and (3,4) give 2 and pass.
        foreach (var c1 in crystals)
        {
            var pos1 = c1.Transform.Position;
            foreach (var c2 in crystals)
            {
                var pos2 = c2.Transform.Position;
                var distance = Mathf.Abs(pos1.X - pos2.X) + Mathf.Abs(pos1.Z - pos2.Z);
                if (distance == 1)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shared by every call and drained before GetTraversableTiles returns, so it is empty at the
    /// start of the next call.
    /// </summary>
    private static readonly Queue<Vec2Int> QueueCache = new Queue<Vec2Int>();

    /// <summary>
    /// Breadth-first flood fill from root across tiles whose floor height differs by at most 1 from
    /// the current tile's surface height; returns how many tiles were reached, root included. The
    /// dictionary passed in must not hold root, and adjacencyCounts needs a slot for every possible
    /// neighbour count.
    /// </summary>
    public static int GetTraversableTiles(VoxelGrid grid, Vec2Int root, Dictionary<Vec2Int, int> traversableTileCache, int[] adjacencyCounts, out bool hasLedges)
    {
        traversableTileCache.Add(root, 0);

        QueueCache.Enqueue(root);

        hasLedges = false;
        for (int i = 0; i < adjacencyCounts.Length; i++)
            adjacencyCounts[i] = 0;

        while (QueueCache.Count != 0)
        {
            var currTile = QueueCache.Dequeue();
            var currTileHeight = grid.GetSurfaceHeight(currTile);
            var currTileLength = traversableTileCache[currTile];

            var adjCount = 0;
            // Every neighbour with a floor counts towards adjCount, including one beyond a ledge
            // that is not entered.
            foreach (var dir in Vec2Int.UnitDirections)
            {
                var neighbour = currTile + dir;

                var floorOpt = grid.GetFloorHeight(neighbour);

                if (!floorOpt.HasValue)
                    continue;

                adjCount++;

                var floorHeight = floorOpt.Value;
                // A height step of more than 1 is a ledge: surface 2 against neighbour floor 4
                // differs by 2, so the neighbour is not entered and hasLedges is set.
                if (Mathf.Abs(floorHeight - currTileHeight) > 1)
                {
                    hasLedges = true;
                    continue;
                }

                // Each stored value is the step count from root.
                var tileLength = currTileLength + 1;
                if (!traversableTileCache.TryGetValue(neighbour, out var existingLength))
                {
                    traversableTileCache.Add(neighbour, tileLength);
                    QueueCache.Enqueue(neighbour);
                }
                else if (existingLength > tileLength)
                {
                    traversableTileCache[neighbour] = tileLength;
                }
            }
            // Tallied once per dequeued tile, and each tile is enqueued only on first sight, so
            // the counts add up to the returned tile count.
            adjacencyCounts[adjCount]++;
        }
        return traversableTileCache.Count;
    }
}
