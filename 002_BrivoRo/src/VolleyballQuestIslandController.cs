/*
 * Keeps one volleyball on the quest island and resets it when it is lost. After each step it
 * adopts the quest behaviour's ball if that differs, destroying its own. If no live ball remains,
 * or the ball stands on grass, it fails a running volleyball quest and respawns the ball.
 * ResetBall removes the old ball and places a new one of the authored variant near
 * DefaultBallSpawnPosition.
 */
using System.Collections.Generic;
using Quest.Quests;
using UnityEngine;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Objects.Ball;

public class VolleyballQuestIslandController : QuestIslandController
{

    [GridPosition]
    public Vector3Int DefaultBallSpawnPosition;
    public VolleyBallQuest VolleyballQuest;
    public GridObjectReference<BallObject> SelectedBall;
    BallObject actualBall;

    VolleyBallQuestBehaviour volleyBallQuestBehaviour;

    /// <summary>
    /// The spawn search stops after this many placeable cells, and one of them is picked.
    /// </summary>
    const int NumCandidatePosForBallPlacement = 6;

    public override void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        base.Initialize(controller, questBehaviours);
        // Null when no behaviour exists for this quest id or it has another type, which AfterStep
        // checks for.
        volleyBallQuestBehaviour = GetQuestBehaviour(VolleyballQuest.QuestId) as VolleyBallQuestBehaviour;

        actualBall = SelectedBall.GetObject(this.Grid);
    }

    public override void AfterStep(Level level)
    {
        base.AfterStep(level);

         // Switches only to a live quest ball that differs from the tracked one, destroying the
         // tracked ball so that one ball remains.
         if (volleyBallQuestBehaviour != null && volleyBallQuestBehaviour.ActualBall is { WasDestroyedOrTransformed: false } && actualBall != volleyBallQuestBehaviour.ActualBall)
        {
            if (actualBall is { WasDestroyedOrTransformed: false }) actualBall.DestroyImmediate();
            actualBall = volleyBallQuestBehaviour.ActualBall;
        }
        
        bool ballIsCurrentlyValid = actualBall is { WasDestroyedOrTransformed: false };
        // A ball on grass ground is handled like a missing ball: both fall through to the
        // fail-and-reset path below.
        bool ballIsOnGround = ballIsCurrentlyValid && Grid.GetGroundMaterialAt(actualBall.Cell) == Constants.GroundMaterials.Grass;
        if (ballIsCurrentlyValid && !ballIsOnGround) return;
            
        // Dont know else when to fail
        if (volleyBallQuestBehaviour != null && volleyBallQuestBehaviour.State == QuestStates.InProgress) volleyBallQuestBehaviour.FailQuest(false);
        // Runs whether or not a quest was failed.
        ResetBall();
    }

    // spawn ball at random location around gridCell
    public void ResetBall()
    {
        if (actualBall is { WasDestroyedOrTransformed: false })
            this.Level.Controller.RemoveObjectFromGridAndLevel(actualBall, shouldDestroy: true);
        
        // The variant is read from the island asset's original grid, so a respawned ball matches
        // the authored one.
        var oldVariant = SelectedBall.GetObject(IslandController.IslandAsset.OriginalGrid).VariantId;

        var newBall = new BallObject() { VariantId = oldVariant };

        // The search works in the XZ plane and drops the spawn position's Y; candidates are stored
        // with Y 0 and turned back to XZ for placement.
        Vec2Int cell = DefaultBallSpawnPosition.ToAnimo().XZ;

        var pooledList = PooledList<Vec3Int>.Acquire(out var candidateCells);
        try
        {
            // Offsets within distance 5 are tried in the order IterateByDistance yields them; for
            // example, once six placeable cells are collected, the loop ends.
            foreach (var sampleDelta in GridUtils.IterateByDistance(5f))
            {
                var sampleCell = cell + sampleDelta;
                if (Grid.CanPlace(newBall, sampleCell))
                    candidateCells.Add(sampleCell.X0Z);

                if (candidateCells.Count >= NumCandidatePosForBallPlacement)
                    break;
            }

            var newCell = candidateCells.Pick();
            // Pick yields a nullable cell, and .Value throws if it holds none.
            Grid.PlaceOnImmediate(newBall, newCell!.Value.XZ);

            actualBall = newBall;
        }
        finally
        {
            // The pooled list goes back to the pool even if placement throws.
            pooledList.Dispose();
        }
    }
    
}
