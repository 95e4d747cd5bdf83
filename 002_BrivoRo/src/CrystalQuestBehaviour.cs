/*
 * Runs the basic crystal-collection quest. Each step adds one for every collect intent, caused by
 * a participant, that targets a tracked crystal, and completes the quest when that count reaches
 * the crystal total minus leeway. RequiresQuestReset detects when the goal has become unreachable,
 * and OnReset rebuilds the crystals from the island's original grid. On failure, remaining
 * crystals may also be deleted, depending on the asset setting.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Tools;
using static BrivoRo.Animo.Tools.EnumerableExtensions;

public class CrystalQuestBehaviour : QuestBehaviour<CollectCrystalsQuest>
{
    public int CurrentlyCollected { get; private set; }
    public int NumCollectible => QuestAsset.SelectedCrystals.List.Count;

    public readonly List<CrystalObject> ActualCrystals = new();

    /// <summary>
    /// With 4 crystals and leeway 0, each collection adds 0.25.
    /// </summary>
    protected override float CalculateProgress() => (float)CurrentlyCollected / (NumCollectible - QuestAsset.LeewayCrystals);

    public override void OnInitialize()
    {
        base.OnInitialize();
        QuestAsset.SelectedCrystals.GetObjects(Grid, ActualCrystals);
    }

    public override void OnReset()
    {
        CurrentlyCollected = 0;
        foreach (var actualCrystal in ActualCrystals)
        {
            if (actualCrystal is { WasDestroyedOrTransformed: false})
                actualCrystal.DestroyImmediate();
        }
        ActualCrystals.Clear();
        // The using declaration disposes the lease when the method returns, so the list is valid
        // only inside this method.
        using var originalCrystalsLease =
            PooledList<CrystalObject>.Acquire(out var originalCrystals);
        QuestAsset.SelectedCrystals.GetObjects(Island.OriginalGrid, originalCrystals);
        foreach (var originalCrystal in originalCrystals)
        {
            var actualCrystal = new CrystalObject { VariantId = originalCrystal.VariantId };
            // If placement fails, overlaps at the original cell are cleared and placement is
            // retried. A crystal that still fails is not tracked, and the count check in
            // RequiresQuestReset then fails.
            if (Grid.PlaceOnImmediate(actualCrystal, originalCrystal.Transform) ||
                TryFixOverlaps(actualCrystal, originalCrystal.Cell) &&
                Grid.PlaceOnImmediate(actualCrystal, originalCrystal.Transform))
                ActualCrystals.Add(actualCrystal);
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
            foreach (var intent in collectedIntents)
            {
                if (!ActualCrystals.Contains(intent.Source))
                    continue;
                CurrentlyCollected++;
                finished = character;
            }
        }
        if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress,  1))  Complete(finished);
    }

    public override bool RequiresQuestReset()
    {
        // TrueForAll returns true for an empty list, so having no participants forces a reset.
        // Null entries count as not helpless.
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false)) return true;
        if (ActualCrystals.Count < NumCollectible) return true;

        var actualCount = ActualCrystals.CountNonAlloc(it => it != null && !it.WasDestroyedOrTransformed);
        // With 4 crystals, leeway 1, 1 collected and 1 intact, 2 < 3 forces a reset.
        if (actualCount + CurrentlyCollected < NumCollectible - QuestAsset.LeewayCrystals) return true;
        return false;
    }

    public override void OnQuestFail()
    {
        base.OnQuestFail();
        // Only crystals that are still intact are destroyed. The tracked list is kept until
        // OnReset clears it.
        if (!QuestAsset.DeleteCrystalsUponFail) return;

        foreach (var actualCrystal in ActualCrystals)
        {
            if (actualCrystal is { WasDestroyedOrTransformed: false })
                actualCrystal.DestroyImmediate();
        }
    }
}
