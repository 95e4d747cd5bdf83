/*
 * Defines a quest to water wilted flowers. Progress is the share of selected flowers that have
 * turned into an object of type FlorettoBallCyan, and the quest completes without crediting a
 * character once all have. The behaviour keeps live flower and water gun instances and rebuilds
 * them from the island's original grid on reset. It asks for a reset when characters, guns or
 * flowers are gone.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.WaterGun;
using BrivoRo.Animo.Objects.WiltedFlower;
using BrivoRo.Animo.Tools;

public class WaterWiltedFlowersQuest : QuestAsset<WaterWiltedFlowersQuestBehaviour>
{
    public GridObjectReferenceList<WiltedFlowerObject> SelectedWiltedFlowers = new GridObjectReferenceList<WiltedFlowerObject>();
    public GridObjectReferenceList<WaterGunObject> SelectedWaterGuns = new GridObjectReferenceList<WaterGunObject>();
}

public class WaterWiltedFlowersQuestBehaviour : QuestBehaviour<WaterWiltedFlowersQuest>
{
    public readonly List<WiltedFlowerObject> ActualWiltedFlowers = new List<WiltedFlowerObject>();
    public readonly List<WaterGunObject> ActualWaterGuns = new List<WaterGunObject>();

    /// <summary>
    /// The target is the number of selected references, not the number of live flowers, so a flower
    /// that failed to place still counts toward it.
    /// </summary>
    public int NumberToWater => QuestAsset.SelectedWiltedFlowers.List.Count;
    /// <summary>
    /// Counts flowers whose transformed object has type FlorettoBallCyan; a flower that has not
    /// been transformed has no TransformedInto and is not counted.
    /// </summary>
    public int NumNonWiltedFlowers => ActualWiltedFlowers.CountNonAlloc(it => it.TransformedInto?.TypeId == BrivoRo.Animo.Constants.TypeIds.FlorettoBallCyan);

    protected override float CalculateProgress()
    {
        // Example: 4 selected flowers with 3 turned gives 0.75; with nothing selected and nothing
        // counted, the float division gives NaN instead of throwing.
        return (float)this.NumNonWiltedFlowers / this.NumberToWater;
    }

    public override void OnInitialize()
    {
        base.OnInitialize();
        
        QuestAsset.SelectedWiltedFlowers.GetObjects(this.Level.Grid, this.ActualWiltedFlowers);
        QuestAsset.SelectedWaterGuns.GetObjects(this.Level.Grid, this.ActualWaterGuns);
    }
    
    public override void OnReset()
    {
        // A transformed flower is removed through what it became, if that is still intact; an
        // intact flower is removed itself.
        foreach (WiltedFlowerObject wiltedFlower in this.ActualWiltedFlowers)
        {   
            if (wiltedFlower != null && wiltedFlower.WasDestroyedOrTransformed)
            {
                var transformedInto = wiltedFlower.TransformedInto;
                if (transformedInto != null && !transformedInto.WasDestroyedOrTransformed)
                {
                    wiltedFlower.TransformedInto.DestroyImmediate();
                }
            }
            else if (wiltedFlower != null && !wiltedFlower.WasDestroyedOrTransformed)
            {
                wiltedFlower.DestroyImmediate();
            }
        }
        this.ActualWiltedFlowers.Clear();


        using var _selectedWiltedFlowersPooled = PooledList<WiltedFlowerObject>.Acquire(out List<WiltedFlowerObject> selectedWiltedFlowers);
        QuestAsset.SelectedWiltedFlowers.GetObjects(this.Island.OriginalGrid, selectedWiltedFlowers);

        foreach (WiltedFlowerObject selectedWiltedFlower in selectedWiltedFlowers)
        {
            WiltedFlowerObject replacementWiltedFlower = new WiltedFlowerObject();

            //copy the original variant
            replacementWiltedFlower.VariantId = selectedWiltedFlower.VariantId;

            // A failed placement is retried once after clearing overlaps at the original cell; a
            // flower that still does not fit is left out, and RequiresQuestReset then sees fewer
            // flowers than NumberToWater.
            if (Grid.PlaceOnImmediate(replacementWiltedFlower, selectedWiltedFlower.Transform)
                || (this.TryFixOverlaps(replacementWiltedFlower, selectedWiltedFlower.Cell)
                    && Grid.PlaceOnImmediate(replacementWiltedFlower, selectedWiltedFlower.Transform)))
            {
                this.ActualWiltedFlowers.Add(replacementWiltedFlower);
            }
        }

        // Water guns are removed only while intact and are rebuilt the same way.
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


        // Progress comes from the flowers' current state, not from spray intents, so no character
        // is credited on completion.
        if (MathHelpers.IsGreaterThanOrApproxEqualTo(this.Progress, 1f))
        {
            this.Complete(null);
        }
    }

    public override bool RequiresQuestReset()
    {
        if (this.Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false))
        {
            return true;
        }
        if (ActualWiltedFlowers.Count < NumberToWater)
        {
            return true;
        }
        // Each flower must be intact or have turned into an object that is still intact; a single
        // null flower, or one whose transformed object is also gone, asks for a reset.
        if (!ActualWiltedFlowers.TrueForAll(it => it != null && (!it.WasDestroyedOrTransformed || it.TransformedInto?.WasDestroyedOrTransformed == false)))
        {
            return true;
        }
        if (ActualWaterGuns.Count < QuestAsset.SelectedWaterGuns.List.Count)
        {
            return true;
        }
        // A reset is also requested when every gun is used up, or when the gun list is empty.
        if (ActualWaterGuns.TrueForAll(it => it != null && it.WasDestroyedOrTransformed))
        {
            return true;
        }
        return false;
    }
}
