/*
 * Runs a snow pal building quest. After each step it counts the snow pals that the quest's
 * characters created, and it completes the quest once enough are built. On reset it removes
 * leftover balls and pals and places new balls from the island's original grid.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.LargeSnowball;
using BrivoRo.Animo.Objects.SnowPal;
using BrivoRo.Animo.Tools;

public class BuildSnowpalQuestBehaviour : QuestBehaviour<BuildSnowpalQuest>
{
    public readonly List<LargeSnowballObject> ActualLargeSnowBalls = new();
    public int NumBuilt { get; private set; }
    public readonly List<SnowPalObject> CreatedSnowPals = new();

    /// <summary>
    /// This is the share of the target built so far: 2 of 3 gives about 0.67.
    /// </summary>
    protected override float CalculateProgress() => NumBuilt / (float) QuestAsset.RequiredToBuild;

    public override void OnInitialize()
    {
        base.OnInitialize();

        // Resolves the asset's ball references against the live grid.
        QuestAsset.SelectedLargeSnowBalls.GetObjects(Grid, ActualLargeSnowBalls);
    }

    public override void OnReset()
    {
        NumBuilt = 0;

        // Only objects still on the grid are destroyed, so the previous attempt's balls and pals
        // are gone before new balls are placed.
        foreach (var ball in ActualLargeSnowBalls) 
            if (ball is not null && !ball.WasDestroyedOrTransformed) ball.DestroyImmediate();
        foreach (var pal in CreatedSnowPals) 
            if (pal is not null && !pal.WasDestroyedOrTransformed) pal.DestroyImmediate();
        ActualLargeSnowBalls.Clear();

        using var pooledBallsInCopy = PooledList<LargeSnowballObject>.Acquire(out var ballsInCopy);
        QuestAsset.SelectedLargeSnowBalls.GetObjects(Island.OriginalGrid, ballsInCopy);

        foreach (var ballInCopy in ballsInCopy) {
            var ballToUse = new LargeSnowballObject
            {
                VariantId = ballInCopy.VariantId,
            };
            // If placement fails and TryFixOverlaps clears the cell, placement is tried once more.
            // A ball that still cannot be placed is left out, so the count check in
            // RequiresQuestReset asks for a reset.
            if (Grid.PlaceOnImmediate(ballToUse, ballInCopy.Transform) || (TryFixOverlaps(ballToUse, ballInCopy.Cell) && Grid.PlaceOnImmediate(ballToUse, ballInCopy.Transform)))
                ActualLargeSnowBalls.Add(ballToUse);
        }

        CreatedSnowPals.Clear();
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (State != QuestStates.InProgress) return;

        CharacterBehaviour finished = null;
        using var pooledCausedIntents = PooledList<BrivoRo.Animo.Intents.OnCreatedIntent>.Acquire(out var causedIntentsList);
        foreach (var character in Characters) {
            if (character == null) {
                continue;
            }

            var animo = character.Character;
            if (animo.Grid == null) {
                continue;
            }

            var grid = animo.Grid;
            causedIntentsList.Clear();

            // Each snow pal caused this step adds one to NumBuilt and is kept so it can be removed
            // on reset. The last such character is credited with completion.
            animo.FindCausedIntents(grid, false, causedIntentsList);
            foreach (var intent in causedIntentsList) {
                if (intent?.Source?.TypeId is not TypeIds.SnowPal)
                    continue;

                NumBuilt++;
                CreatedSnowPals.Add((SnowPalObject) intent.Source);
                finished = character;
            }
        }

        if (Progress.IsGreaterThanOrApproxEqualTo(1))
            Complete(finished);
    }

    /// <summary>
    /// The quest needs a reset when all characters are helpless, or when too few large snowballs
    /// remain to build the snow pals still required
    /// </summary>
    public override bool RequiresQuestReset()
    {
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false))
            return true;

        if (ActualLargeSnowBalls.Count < QuestAsset.SelectedLargeSnowBalls.List.Count)
            return true;

        var validSnowBalls = ActualLargeSnowBalls.CountNonAlloc(it => it is not null && !it.WasDestroyedOrTransformed);
        // Each pal still needed takes two surviving balls: with 3 valid balls, 3 required and 1
        // built, 1.5 < 2, so a reset is needed.
        return validSnowBalls / 2f < (QuestAsset.RequiredToBuild - NumBuilt);
    }
}
