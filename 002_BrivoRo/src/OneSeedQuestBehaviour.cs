/*
 * Counts every tree on the grid, healthy or wilted, and completes the quest with no particular
 * completer once that count reaches the target.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Tools;

/// The QuestBehaviour for the OneSeedQuest
public class OneSeedQuestBehaviour : QuestBehaviour<OneSeedQuest>
{
    public int NumTreesOnIsland => Grid.Objects.CountNonAlloc(it => it is { TypeId: TypeIds.Tree or TypeIds.WiltedTree });

    protected override float CalculateProgress()
    {
        // With the default target of 20, ten trees on the grid give 0.5.
        return (float)NumTreesOnIsland / QuestAsset.NumTreesToPlant;
    }

    /// <summary>
    /// Nothing needs resetting here, because progress is recounted from the grid on each call.
    /// </summary>
    public override void OnReset()
    {
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (State != QuestStates.InProgress) return;

        if (Progress >= 1)
            Complete(null);
    }

    public override bool RequiresQuestReset()
    {
        //Everyone is dead
        if (Characters.TrueForAll(it => it?.Character is { IsHelpless: true }))
            return true;

        return false;
    }
}
