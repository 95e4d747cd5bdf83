/*
 * Runs a crystal-collection quest that also keeps a set of flowers on the grid. Each step, collect
 * intents caused by participants add to a counter, but only when they target tracked crystals, and
 * the quest completes once that count covers all crystals minus the allowed leeway.
 * RequiresQuestReset signals that the goal is out of reach or that a tracked flower is gone.
 * OnReset then rebuilds both crystals and flowers from the island's original grid.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Tools;
using static BrivoRo.Animo.Tools.EnumerableExtensions;

/// <summary>
/// Extension of the vanilla CrystalQuest, now with the need to avoid certain flowers.
/// Basically an exact copy of the vanilla CrystalQuest, but with added flowers.
/// </summary>
public class CollectCrystalsAvoidFlowersQuestBehaviour : QuestBehaviour<CollectCrystalsAvoidFlowersQuest>
{
    public int CurrentlyCollected { get; private set; }
    public int NumCollectible => QuestAsset.SelectedCrystals.List.Count;

    public readonly List<CrystalObject> ActualCrystals = new();
    public readonly List<FlowerObject> ActualFlowers = new();

    /// <summary>
    /// Leeway lowers the target. For example, with 5 crystals and leeway 1, progress is
    /// collected/4, so 4 collected gives 1.0.
    /// </summary>
    protected override float CalculateProgress() =>
        (float)CurrentlyCollected / (NumCollectible - QuestAsset.LeewayCrystals);

    public override void OnInitialize()
    {
        base.OnInitialize();
        // Binds the asset's references to the level grid's objects. OnReset later replaces these
        // with fresh copies.
        QuestAsset.SelectedCrystals.GetObjects(Level.Grid, ActualCrystals);
        QuestAsset.SelectedFlowers.GetObjects(Level.Grid, ActualFlowers);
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
            var actualCrystal = new CrystalObject {VariantId = originalCrystal.VariantId};
            if (Grid.PlaceOnImmediate(actualCrystal, originalCrystal.Transform) ||
                TryFixOverlaps(actualCrystal, originalCrystal.Cell) &&
                Grid.PlaceOnImmediate(actualCrystal, originalCrystal.Transform))
                ActualCrystals.Add(actualCrystal);
        }

        foreach (var actualFlower in ActualFlowers)
        {
            // A transformed flower has left the grid as something else. That replacement is
            // removed if it still exists, so rebuilding from the original does not leave both on
            // the grid.
            if (actualFlower != null && actualFlower.WasDestroyedOrTransformed)
            {
                if (actualFlower.TransformedInto is { WasDestroyedOrTransformed: false})
                    actualFlower.TransformedInto.DestroyImmediate();
            }
            else if (actualFlower is { WasDestroyedOrTransformed: false})
                actualFlower.DestroyImmediate();
        }
        ActualFlowers.Clear();
        using var originalsLease =
            PooledList<FlowerObject>.Acquire(out var originals);
        QuestAsset.SelectedFlowers.GetObjects(Island.OriginalGrid, originals);
        foreach (var original in originals)
        {
            var actual = new FlowerObject {VariantId = original.VariantId};
            // Same placement fallback as for crystals: try the original transform, else clear
            // overlaps at the original cell and retry. Flowers that still fail are not tracked.
            if (Grid.PlaceOnImmediate(actual, original.Transform) ||
                TryFixOverlaps(actual, original.Cell) &&
                Grid.PlaceOnImmediate(actual, original.Transform))
                ActualFlowers.Add(actual);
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
            // The list is cleared per character so that each character's intents are counted only
            // once.
            animoCharacter.FindCausedIntents(grid, false, collectedIntents);
            foreach (var intent in collectedIntents)
            {
                if (!ActualCrystals.Contains(intent.Source))
                    continue;
                CurrentlyCollected++;
                // If several characters collect in one step, the last one is passed to Complete.
                finished = character;
            }
        }

        if (MathHelpers.IsGreaterThanOrApproxEqualTo(Progress, 1)) Complete(finished);
    }

    public override bool RequiresQuestReset()
    {
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false)) return true;
        if (ActualCrystals.Count < NumCollectible) return true;

        var actualCount = ActualCrystals.CountNonAlloc(it => it != null && !it.WasDestroyedOrTransformed);
        // Uses the same target as progress. With 5 crystals, leeway 1, 2 collected and 1 still
        // intact, 3 < 4 makes the quest unwinnable and forces a reset.
        if (actualCount + CurrentlyCollected < NumCollectible - QuestAsset.LeewayCrystals) return true;

        if (ActualFlowers.Count < QuestAsset.SelectedFlowers.List.Count) return true;
        // Any tracked flower that is null, destroyed or transformed counts as failing the avoid
        // condition.
        if (!ActualFlowers.TrueForAll(it => it != null && !it.WasDestroyedOrTransformed)) return true;
        return false;
    }

}
