/*
 * Runs a quest to plant flower seeds. OnInitialize looks up the selected seeds, OnAfterStep counts
 * each successful plant intent whose source is one of them, and the quest completes when that
 * count reaches the asset's target. OnReset destroys the seeds, or what they became, and rebuilds
 * them from the island's original grid, so ActualFlowerSeeds holds the instances that counting and
 * RequiresQuestReset check.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.FlowerSeed;
using BrivoRo.Animo.Tools;

public class PlantAnyFlowerSeedsQuestBehaviour : QuestBehaviour<PlantAnyFlowerSeedsQuest>
{
    public readonly List<FlowerSeedObject> ActualFlowerSeeds = new List<FlowerSeedObject>();

    public int NumPlanted { get; private set; }

    /// <summary>
    /// Example: a target of 3 with two planted gives 0.667, and a third gives 1, which completes
    /// the quest; a target of zero yields infinity or NaN rather than an exception.
    /// </summary>
    protected override float CalculateProgress() => (float)this.NumPlanted / this.QuestAsset.NumFlowerSeedsToPlant;

    public override void OnInitialize()
    {
        base.OnInitialize();

        QuestAsset.SelectedFlowerSeeds.GetObjects(this.Grid, this.ActualFlowerSeeds);
    }

    public override void OnReset()
    {
        this.NumPlanted = 0;

        // For a transformed seed, the object it became is destroyed if it is still intact; an
        // intact seed is destroyed itself.
        foreach (FlowerSeedObject flowerSeed in this.ActualFlowerSeeds)
        {
            if (flowerSeed != null && flowerSeed.WasDestroyedOrTransformed)
            {
                var transformedInto = flowerSeed.TransformedInto;
                if (transformedInto != null && !transformedInto.WasDestroyedOrTransformed)
                {
                    flowerSeed.TransformedInto.DestroyImmediate();
                }
            }
            else if (flowerSeed != null && !flowerSeed.WasDestroyedOrTransformed)
            {
                flowerSeed.DestroyImmediate();
            }
        }
        this.ActualFlowerSeeds.Clear();

        using var _selectedFlowerSeedsPooled = PooledList<FlowerSeedObject>.Acquire(out List<FlowerSeedObject> selectedFlowerSeeds);

        QuestAsset.SelectedFlowerSeeds.GetObjects(this.Island.OriginalGrid, selectedFlowerSeeds);
        foreach (FlowerSeedObject selectedFlowerSeed in selectedFlowerSeeds)
        {
            var replacementFlowerSeed = new FlowerSeedObject
            {
                VariantId = selectedFlowerSeed.VariantId,
            };

            // A failed placement is retried once after clearing overlaps at the original cell; a
            // seed that still does not fit is left out, which makes RequiresQuestReset ask for
            // another reset.
            if (Grid.PlaceOnImmediate(replacementFlowerSeed, selectedFlowerSeed.Transform)
                || (this.TryFixOverlaps(replacementFlowerSeed, selectedFlowerSeed.Cell)
                    && Grid.PlaceOnImmediate(replacementFlowerSeed, selectedFlowerSeed.Transform)))
            {
                this.ActualFlowerSeeds.Add(replacementFlowerSeed);
            }
        }
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (this.State != QuestStates.InProgress)
        {
            return;
        }

        // Ends as the last character, in Characters order, with a counted plant, or null if none
        // was counted.
        CharacterBehaviour doneByCharacter = null;

        using var _pooledList = PooledList<PlantIntent>.Acquire(out List<PlantIntent> plantIntents);

        foreach (CharacterBehaviour character in this.Characters)
        {
            if (character == null)
            {
                continue;
            }

            CharacterObject characterObject = character.Character;
            if (characterObject.Grid == null)
            {
                continue;
            }
            VoxelGrid grid = characterObject.Grid;

            plantIntents.Clear();
            characterObject.FindCausedIntents(grid, false, plantIntents);

            foreach (PlantIntent intent in plantIntents)
            {
                if (intent == null || !intent.DidSucceed)
                {
                    continue;
                }

                if (intent.Source is not FlowerSeedObject flowerSeed)
                {
                    continue;
                }

                // Plants of seeds this quest did not create do not count.
                if (!ActualFlowerSeeds.Contains(flowerSeed))
                {
                    continue;
                }

                this.NumPlanted++;
                doneByCharacter = character;
            }
        }
        if (MathHelpers.IsGreaterThanOrApproxEqualTo(this.Progress, 1f))
        {
            this.Complete(doneByCharacter);
        }
    }

    public override bool RequiresQuestReset()
    {
        // A null character, or one without a Character, counts as not helpless and so blocks this
        // reset.
        if (this.Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false))
        {
            return true;
        }
        if (ActualFlowerSeeds.Count < QuestAsset.SelectedFlowerSeeds.List.Count)
        {
            return true;
        }
        
        return false;
    }
}
