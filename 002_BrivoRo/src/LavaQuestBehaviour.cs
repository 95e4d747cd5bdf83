/*
 * Tracks crystal collection for the lava quest. OnReset zeroes the counter and reads the selected
 * crystals, axes and block makers from the live grid. OnAfterStep scans each character's caused
 * CollectCrystalIntents, counts and removes each tracked crystal once, and completes the quest
 * when progress reaches 1. RequiresQuestReset asks for a reset when a tracked crystal is gone,
 * every character is helpless, or too few crystals remain to reach the target.
 */
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.BlockMaker;
using BrivoRo.Animo.Objects.Crystal;
using System.Collections.Generic;
using BrivoRo.Animo.Tools;

/// <summary>
/// The QuestBehaviour for the LavaQuest. 
/// </summary>
public class LavaQuestBehaviour : QuestBehaviour<LavaQuest>
{
    public int NumCollected { get; set; } = 0;

    /// <summary> The number of crystals to be collected (targeted by the quest_asset) </summary>
    public int NumberCollectible => QuestAsset.SelectedCrystals.List.Count;
    protected override float CalculateProgress()
    {
        // Leeway lowers the target: with 5 selected crystals and a leeway of 1, collecting 2 gives
        // 2 / 4 = 0.5.
        return (float)NumCollected / (NumberCollectible - QuestAsset.LeewayCrystals);
    }
    public List<CrystalObject> ActualCrystals { get; } = new();
    public List<AxeObject> ActualAxes { get; } = new();
    public List<BlockMakerObject> ActualBlockMakers { get; } = new();

    public override void OnReset()
    {
        NumCollected = 0;
        QuestAsset.SelectedCrystals.GetObjects(Grid, ActualCrystals);
        QuestAsset.SelectedAxes.GetObjects(Grid, ActualAxes);
        QuestAsset.SelectedBlockMakers.GetObjects(Grid, ActualBlockMakers);
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (State != QuestStates.InProgress) return;

        CharacterBehaviour? completer = null;
        foreach (var character in Characters)
        {
            var characterObject = character.Character;
            if (characterObject.Grid is not { } grid)
                continue;

            using (PooledList<CollectCrystalIntent>.Acquire(out var deliverIntents))
            {
                characterObject.FindCausedIntents(grid, false, deliverIntents);
                foreach (var intent in deliverIntents)
                {
                    // Only crystals still in ActualCrystals count, and removing them below stops a
                    // crystal from being counted again on later steps.
                    if (!ActualCrystals.Contains(intent.Source))
                        continue;

                    NumCollected++;
                    ActualCrystals.Remove(intent.Source);
                    // If several characters collect in the same step, the last one found is the
                    // one passed to Complete.
                    completer = character;
                }
            }
        }

        if (Progress >= 1)
            Complete(completer);
    }


    /// <summary>
    /// Example for the shortage check: 5 selected, leeway 1, 1 collected and 2 left gives 3 &lt; 4,
    /// so a reset is needed.
    /// </summary>
    public override bool RequiresQuestReset()
    {
        //Something is broken
        if (!ActualCrystals.TrueForAll(crystal => crystal is not null && !crystal.WasDestroyedOrTransformed))
            return true;

        //Everyone is dead
        if (Characters.TrueForAll(it => it?.Character is { IsHelpless: true }))
            return true;


        //We have too few crystals (i.e a select was destroyed or removed during runtime) to complete the quest
        if (ActualCrystals.Count + NumCollected < NumberCollectible - QuestAsset.LeewayCrystals)
            return true;

        return false;
    }
}
