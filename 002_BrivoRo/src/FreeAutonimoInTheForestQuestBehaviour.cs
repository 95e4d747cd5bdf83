/*
 * Checks whether the Autonimo can reach an escape cell and completes the quest as soon as it can.
 * OnInitialize builds the escape condition and binds the Autonimo, obstacle and tool references to
 * live objects. OnReset destroys them and recreates each one from the island's original grid.
 * CalculateProgress runs a breadth search from the Autonimo's cell over walkable cells, so
 * Progress is only ever 0 or 1. RequiresQuestReset asks for a rebuild when all characters are
 * helpless or the tools are lost.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

public class FreeAutonimoInTheForestQuestBehaviour : QuestBehaviour<FreeAutonimoInTheForestQuest>
{
    public readonly List<GridObject> ActualObstacles = new();
    public readonly List<GridObject> ActualTools = new();

    /// <summary>
    /// Built once in OnInitialize; it reads ActualAutonimo each time it runs, so it follows the
    /// object that OnReset recreates.
    /// </summary>
    private CellCondition _escapeCellCondition;
    private TraversalCheck _autonimoTraversal;

    public CharacterObject ActualAutonimo { get; set; }

    protected override float CalculateProgress()
    {
        // If no Autonimo is placed, progress is 0.
        if (ActualAutonimo == null) return 0;

        return BreadthSearch.GetAccessibleCell(Grid, ActualAutonimo.Cell,
            _escapeCellCondition, QuestAsset.RequiredEscapeDistance, CharacterObject.CanWalkThrough).HasValue ? 1 : 0;
    }

    public override void OnInitialize()
    {
        base.OnInitialize();

        _escapeCellCondition = (grid, cell) =>
        {
            if (!grid.IsInRange(cell)) return false;
            if (ActualAutonimo == null) return false;
            // Cells closer than RequiredEscapeDistance to the Autonimo's current cell are
            // rejected; with the default 0, no non-negative distance is rejected.
            if (ActualAutonimo.Cell.DistanceTo(cell) < QuestAsset.RequiredEscapeDistance) return false;

            return true;
        };
        ActualAutonimo = QuestAsset.SelectedAutonimo.GetObject(Grid);
        QuestAsset.SelectedObstacles.GetObjects(Grid, ActualObstacles);
        QuestAsset.SelectedTools.GetObjects(Grid, ActualTools);
    }

    public override void OnReset()
    {
        foreach (var obstacle in ActualObstacles)
        {
            if (obstacle is null) continue;

            if (obstacle.WasDestroyedOrTransformed) continue;
            obstacle.DestroyImmediate();
        }
        ActualObstacles.Clear();

        using (PooledList<GridObject>.Acquire(out var originalObstacles))
        {
            QuestAsset.SelectedObstacles.GetObjects(Island.OriginalGrid, originalObstacles);

            foreach (var originalObstacle in originalObstacles)
            {
                // A new object is made from the original's Info and given its VariantId; placement
                // then uses the same place, fix overlaps, retry pattern as the tools below.
                var actualObstacle = originalObstacle.Info.CreateObject();
                actualObstacle.VariantId = originalObstacle.VariantId;

                if (Grid.PlaceOnImmediate(actualObstacle, originalObstacle.Transform))
                {
                    ActualObstacles.Add(actualObstacle);
                    continue;
                }

                // An obstacle that cannot be placed even after its overlaps are cleared is dropped
                // from ActualObstacles.
                if (!TryFixOverlaps(actualObstacle, originalObstacle.Cell)) continue;
                if (!Grid.PlaceOnImmediate(actualObstacle, originalObstacle.Transform)) continue;
                ActualObstacles.Add(actualObstacle);
            }
        }

        foreach (var tool in ActualTools)
        {
            if (tool is null) continue;

            if (tool.WasDestroyedOrTransformed) continue;
            tool.DestroyImmediate();
        }
        ActualTools.Clear();

        using (PooledList<GridObject>.Acquire(out var originalTools))
        {
            QuestAsset.SelectedTools.GetObjects(Island.OriginalGrid, originalTools);

            foreach (var originalTool in originalTools)
            {
                var actualTool = originalTool.Info.CreateObject();
                actualTool.VariantId = originalTool.VariantId;

                if (Grid.PlaceOnImmediate(actualTool, originalTool.Transform))
                {
                    ActualTools.Add(actualTool);
                    continue;
                }

                if (!TryFixOverlaps(actualTool, originalTool.Cell)) continue;
                if (!Grid.PlaceOnImmediate(actualTool, originalTool.Transform)) continue;
                ActualTools.Add(actualTool);
            }
        }

        if (ActualAutonimo is { WasDestroyedOrTransformed: false })
        {
            ActualAutonimo.DestroyImmediate();
        }

        ActualAutonimo = null;

        {
            var originalAutonimo = QuestAsset.SelectedAutonimo.GetObject(Island.OriginalGrid);
            var actualAutonimo = new CharacterObject(originalAutonimo.CharacterId, originalAutonimo.VariantId)
            {
                ForceHeuristicBehaviour = originalAutonimo.ForceHeuristicBehaviour,
                HeuristicBehaviour = originalAutonimo.HeuristicBehaviour
            };

            var position = originalAutonimo.Position;
            // The first attempt places by the XZ of the original position, and the retry after
            // fixing overlaps uses the original transform; if both fail, ActualAutonimo stays null
            // and progress reads 0.
            if (Grid.PlaceOnImmediate(actualAutonimo, position.XZ) ||
                TryFixOverlaps(actualAutonimo, originalAutonimo.Cell) && Grid.PlaceOnImmediate(actualAutonimo, originalAutonimo.Transform))
            {
                ActualAutonimo = actualAutonimo;
            }
        }
    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (State != QuestStates.InProgress) return;

        if (Progress >= 1f)
        {
            // Completion passes null as the completing character; because Progress is only 0 or 1,
            // the plain comparison is exact.
            Complete(null);
        }
    }

    public override bool RequiresQuestReset()
    {
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless == true))
        {
            return true;
        }

        // Fewer live tools than selected references means OnReset failed to place one.
        if (ActualTools.Count < QuestAsset.SelectedTools.List.Count)
        {
            return true;
        }

        // Null entries fail this test, so a single null keeps it false; an empty list passes, so
        // with no tools this returns true.
        if (ActualTools.TrueForAll(it => it is not null && it.WasDestroyedOrTransformed))
        {
            return true;
        }

        return false;
    }
}
