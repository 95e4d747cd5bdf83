/*
 * Runs a crystal-collection quest whose scene also contains chosen obstacles and tools. Progress
 * and completion depend only on collect intents that target tracked crystals, measured against the
 * crystal count minus leeway. OnReset rebuilds crystals, obstacles and tools from the island's
 * original grid, in that order. Each group goes through the same destroy, clear and recreate pass,
 * so the three lists always point at live copies. RequiresQuestReset looks at participants,
 * crystals and tools, but not at obstacles.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Tools;
using static BrivoRo.Animo.Tools.EnumerableExtensions;

public class CollectCrystalsWithObstaclesQuestBehaviour : QuestBehaviour<CollectCrystalsWithObstaclesQuest>
{
    /// <summary>
    /// Reset to 0 by OnReset and raised once per matching collect intent in OnAfterStep.
    /// </summary>
    public int CurrentlyCollected { get; set; }
    public int NumCollectible => QuestAsset.SelectedCrystals.List.Count;
        
    public readonly List<CrystalObject> ActualCrystals = new();
    public readonly List<GridObject> ActualObstacles = new();
    public readonly List<GridObject> ActualTools = new();

    /// <summary>
    /// For example, with 6 crystals and leeway 2, the target is 4, so 3 collected gives 0.75.
    /// </summary>
    protected override float CalculateProgress() =>
        (float)CurrentlyCollected / (NumCollectible - QuestAsset.LeewayCrystals);

    public override void OnInitialize()
    {
        base.OnInitialize();
        // Binds the asset references to the level grid's objects before the first reset replaces
        // them.
        QuestAsset.SelectedCrystals.GetObjects(Level.Grid, ActualCrystals);
        QuestAsset.SelectedObstacles.GetObjects(Level.Grid, ActualObstacles);
        QuestAsset.SelectedTools.GetObjects(Level.Grid, ActualTools);
    }

    public override void OnReset()
    {
        CurrentlyCollected = 0;
        foreach (var actualCrystal in ActualCrystals)
        {
            if (actualCrystal is { WasDestroyedOrTransformed: false })
                actualCrystal.DestroyImmediate();
        }

        ActualCrystals.Clear();
        using var originalCrystalsLease =
            PooledList<CrystalObject>.Acquire(out var originalCrystals);
        QuestAsset.SelectedCrystals.GetObjects(Island.OriginalGrid, originalCrystals);
        foreach (var originalCrystal in originalCrystals)
        {
            var actualCrystal = new CrystalObject { VariantId = originalCrystal.VariantId };
            if (Grid.PlaceOnImmediate(actualCrystal, originalCrystal.Transform) ||
                TryFixOverlaps(actualCrystal, originalCrystal.Cell) &&
                Grid.PlaceOnImmediate(actualCrystal, originalCrystal.Transform))
                ActualCrystals.Add(actualCrystal);
        }

        foreach (var actualObstacle in ActualObstacles)
        {
            if (actualObstacle is {WasDestroyedOrTransformed: false})
                actualObstacle.DestroyImmediate();
        }

        ActualObstacles.Clear();
        using var obstaclesLease =
            PooledList<GridObject>.Acquire(out var obstacles);
        QuestAsset.SelectedObstacles.GetObjects(Island.OriginalGrid, obstacles);
        foreach (var original in obstacles)
        {
            // Obstacles and tools can be any grid object type, so each copy is built from the
            // original's Info rather than with a fixed constructor. VariantId is then carried
            // over.
            var actual = original.Info.CreateObject();
            actual.VariantId = original.VariantId;
            // If placement fails, TryFixOverlaps clears the original cell and placement is
            // retried. An obstacle that still fails is dropped from ActualObstacles.
            if (Grid.PlaceOnImmediate(actual, original.Transform) ||
                TryFixOverlaps(actual, original.Cell) &&
                Grid.PlaceOnImmediate(actual, original.Transform))
                ActualObstacles.Add(actual);
        }

        foreach (var actualTool in ActualTools)
        {
            if (actualTool is { WasDestroyedOrTransformed: false })
                actualTool.DestroyImmediate();
        }

        ActualTools.Clear();
        using var toolsLease =
            PooledList<GridObject>.Acquire(out var tools);
        QuestAsset.SelectedTools.GetObjects(Island.OriginalGrid, tools);
        foreach (var original in tools)
        {
            var actualTool = original.Info.CreateObject();
            actualTool.VariantId = original.VariantId;
            if (Grid.PlaceOnImmediate(actualTool, original.Transform) ||
                TryFixOverlaps(actualTool, original.Cell) &&
                Grid.PlaceOnImmediate(actualTool, original.Transform))
                ActualTools.Add(actualTool);
        }
    }
    public override void OnAfterStep()
    {
        base.OnAfterStep();
        if (State != QuestStates.InProgress) return;

        CharacterBehaviour finished = null;
        using var collectedIntentsLease =
            PooledList<CollectCrystalIntent>.Acquire(out var collectedIntents);
        foreach (var character in Characters)
        {
            if (character == null) continue;
            var animoCharacter = character.Character;
            if (animoCharacter.Grid == null) continue;
            var grid = animoCharacter.Grid;
            collectedIntents.Clear();
            animoCharacter.FindCausedIntents(grid, false, collectedIntents);
            // Only intents whose source is a tracked crystal count, so collecting other crystals
            // adds nothing.
            foreach (var intent in collectedIntents)
            {
                if (!ActualCrystals.Contains(intent.Source))
                    continue;
                CurrentlyCollected++;
                finished = character;
            }
        }

        // Completion is tested after all characters are counted, so a step that reaches the target
        // completes in that same step.
        if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1)) Complete(finished);
    }

        public override bool RequiresQuestReset()
        {
            if (Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false)) return true;
            if (ActualCrystals.Count < NumCollectible) return true;

            var actualCount = ActualCrystals.CountNonAlloc(it => it != null && !it.WasDestroyedOrTransformed);
            // Reset is required when intact plus collected crystals can no longer reach the
            // target. For example, with 6 crystals and leeway 2, 1 intact and 2 collected gives 3
            // < 4.
            if (actualCount + CurrentlyCollected < NumCollectible - QuestAsset.LeewayCrystals) return true;

            // Fewer tracked tools than selected means at least one could not be placed during
            // reset.
            if (ActualTools.Count < QuestAsset.SelectedTools.List.Count) return true;
            return false;
        }
}
