/*
 * Defines a quest to water trees. The asset names the water guns and the trees or sprouts on the
 * grid, plus a target count, and the behaviour counts trees and sprouts hit by characters'
 * successful sprays until the target is reached. OnReset rebuilds both sets of objects from the
 * island's original grid, and RequiresQuestReset asks for that when characters or guns are lost.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.WaterGun;
using BrivoRo.Animo.Tools;

public class WaterTreesQuest : QuestAsset<WaterTreesQuestBehaviour>
{
    public GridObjectReferenceList<WaterGunObject> SelectedWaterGuns = new GridObjectReferenceList<WaterGunObject>();
    /// <summary>
    /// Typed as GridObject, so any grid object can be referenced here, but OnAfterStep counts only
    /// sprayed TreeObject and TreeSproutObject instances.
    /// </summary>
    public GridObjectReferenceList<GridObject> SelectedTreeLikes = new GridObjectReferenceList<GridObject>();

    /// <summary>
    /// Target for NumWatered; with the default of 3, progress goes 0, 0.33, 0.67 and then 1, which
    /// completes the quest.
    /// </summary>
    public int NumTreesToWater = 3;
}

public class WaterTreesQuestBehaviour : QuestBehaviour<WaterTreesQuest>
{
    public readonly List<WaterGunObject> ActualWaterGuns = new List<WaterGunObject>();
    public readonly List<GridObject> ActualTreeLikes = new List<GridObject>();

    public int NumWatered { get; set; }

    protected override float CalculateProgress() => (float)this.NumWatered / this.QuestAsset.NumTreesToWater;

    public override void OnInitialize()
    {
        base.OnInitialize();
        
        // Both lists are filled from the level's current grid, while OnReset rebuilds them from
        // the island's original grid.
        QuestAsset.SelectedWaterGuns.GetObjects(this.Level.Grid, this.ActualWaterGuns);
        QuestAsset.SelectedTreeLikes.GetObjects(this.Level.Grid, this.ActualTreeLikes);
    }
    
    public override void OnReset()
    {
        this.NumWatered = 0;
        // Trees that were destroyed or transformed are left alone; only intact ones are removed
        // before the originals are recreated.
        foreach (GridObject treeLike in this.ActualTreeLikes)
        {   
            if (treeLike != null && !treeLike.WasDestroyedOrTransformed)
            {
                treeLike.DestroyImmediate();
            }
        }
        this.ActualTreeLikes.Clear();


        using var _selectedTreeLikesPooled = PooledList<GridObject>.Acquire(out List<GridObject> selectedTreeLikes);
        QuestAsset.SelectedTreeLikes.GetObjects(this.Island.OriginalGrid, selectedTreeLikes);

        foreach (GridObject selectedTreeLike in selectedTreeLikes)
        {
            GridObject replacementTreeLike = selectedTreeLike.Info.CreateObject();

            //copy the original variant
            replacementTreeLike.VariantId = selectedTreeLike.VariantId;

            // A failed placement is retried once after clearing overlaps at the original cell;
            // objects that still do not fit are dropped from ActualTreeLikes.
            if (Grid.PlaceOnImmediate(replacementTreeLike, selectedTreeLike.Transform)
                || (this.TryFixOverlaps(replacementTreeLike, selectedTreeLike.Cell)
                    && Grid.PlaceOnImmediate(replacementTreeLike, selectedTreeLike.Transform)))
            {
                this.ActualTreeLikes.Add(replacementTreeLike);
            }
        }

        // Guns are removed only while intact, then recreated the same way as the trees.
        foreach (WaterGunObject waterGun in this.ActualWaterGuns)
        {
            if (waterGun != null && !waterGun.WasDestroyedOrTransformed)
            {
                waterGun.DestroyImmediate();
            }
        }
        this.ActualWaterGuns.Clear();

        using var _selectedWaterGunsPooled = PooledList<WaterGunObject>.Acquire(out List<WaterGunObject> selectedWaterGuns);

        QuestAsset.SelectedWaterGuns.GetObjects(this.Island.OriginalGrid, selectedWaterGuns);
        foreach (WaterGunObject selectedWaterGun in selectedWaterGuns)
        {
            var replacementWaterGun = new WaterGunObject
            {
                VariantId = selectedWaterGun.VariantId,
            };

            if (Grid.PlaceOnImmediate(replacementWaterGun, selectedWaterGun.Transform)
                || (this.TryFixOverlaps(replacementWaterGun, selectedWaterGun.Cell)
                    && Grid.PlaceOnImmediate(replacementWaterGun, selectedWaterGun.Transform)))
            {
                this.ActualWaterGuns.Add(replacementWaterGun);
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

        // Stays null unless a counted spray is found; otherwise it holds the last character in
        // Characters order that sprayed a tree or sprout.
        CharacterBehaviour doneByCharacter = null;

        using var _pooledList = PooledList<SprayWaterIntent>.Acquire(out List<SprayWaterIntent> sprayWaterIntents);

        foreach (CharacterBehaviour character in this.Characters)
        {
            if (character == null)
            {
                continue;
            }

            var characterObject = character.Character;
            if (characterObject.Grid == null)
            {
                continue;
            }
            var grid = characterObject.Grid;

            // The pooled list is shared across characters, so it is cleared before each lookup.
            sprayWaterIntents.Clear();
            characterObject.FindCausedIntents(grid, false, sprayWaterIntents);

            foreach (SprayWaterIntent intent in sprayWaterIntents)
            {
                if (!intent.DidSucceed)
                {
                    continue;
                }

                // Each tree or sprout in each successful spray adds one: a spray hitting both a
                // tree and a sprout adds 2, and other sprayed objects add nothing.
                foreach (GridObject sprayedObject in intent.SprayedObjects)
                {
                    if (!(sprayedObject is BrivoRo.Animo.Objects.Tree.TreeObject || sprayedObject is BrivoRo.Animo.Objects.TreeSprout.TreeSproutObject))
                    {
                        continue;
                    }

                    this.NumWatered++;
                    doneByCharacter = character;
                }
            }
        }

        if (MathHelpers.IsGreaterThanOrApproxEqualTo(this.Progress, 1f))
        {
            this.Complete(doneByCharacter);
        }
    }

    public override bool RequiresQuestReset()
    {
        if (this.Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false))
        {
            return true;
        }
        // Fewer guns than selected means a replacement gun could not be placed during OnReset.
        if (ActualWaterGuns.Count < QuestAsset.SelectedWaterGuns.List.Count)
        {
            return true;
        }
        // A reset is also requested when every gun has been destroyed or transformed; an empty gun
        // list passes TrueForAll as well.
        if (ActualWaterGuns.TrueForAll(it => it != null && it.WasDestroyedOrTransformed))
        {
            return true;
        }
        return false;
    }
}
