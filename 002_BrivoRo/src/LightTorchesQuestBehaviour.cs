using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.Torch;
using BrivoRo.Animo.Tools;

/// <summary>
/// <see cref="QuestBehaviour"/> for <see cref="LightTorchesQuest"/> (for TITLE-TBD level only)
/// </summary>
public class LightTorchesQuestBehaviour : QuestBehaviour<LightTorchesQuest>
{
    /// <summary> The Autonimo to use for the quest. May be different from <see cref="QuestAsset"/>'s version. </summary>
    public CharacterObject ActualAutonimo { get; private set; }

    public readonly List<TorchObject> ActualTorches = new();
    public readonly List<GridObject> ActualTools = new();
    
    /// <summary> The number of torches lit up </summary>
    public int NumberLit => ActualTorches.CountNonAlloc(it => it is not null && it.IsLit);

    /// <summary> Lit-up torches are progress of the quest, 0 to 1. </summary>
    protected override float CalculateProgress()
    {
        // With 3 selected torches and 2 lit, progress is 2 / 3. Zero selected torches divides by
        // zero.
        return (float)NumberLit / QuestAsset.SelectedTorches.List.Count;
    }

    public override void OnInitialize()
    {
        base.OnInitialize();

        // In play mode and editor preview, initialize the level with the actual quest objects
        ActualAutonimo = QuestAsset.SelectedAutonimo.GetObject(Grid);
        QuestAsset.SelectedTorches.GetObjects(Grid, ActualTorches);
        QuestAsset.SelectedTools.GetObjects(Grid, ActualTools);
    }

    public override void OnComplete()
    {
        base.OnComplete();

        var autonimoCharacter = Level.Controller.GetCharacterBehaviour(ActualAutonimo);
        autonimoCharacter?.Defeat();
    }
    
    public override void OnQuestFail()
    {
        base.OnQuestFail();

        // After quest fail, remove any remaining fire in the vicinity of any torch
        foreach (var torch in ActualTorches)
        {
            // Only a fire on the torch's own cell is removed.
            var atGridObject = Grid.GetObjectAt<FireObject>(torch.Cell);
            if (atGridObject is not null)
                Level.Controller.RemoveObjectFromGridAndLevel(atGridObject);
        }
    }
    
    public override void OnReset()
    {
        // Remove any remaining fires from the level. The fires that torches spawn shouldn't carry over when the
        // quest resets.
        foreach (var torch in ActualTorches)
        {
            // Runs before the torches are destroyed below, because their cells are still needed to
            // find the fires.
            var objectAtCell = Grid.GetObjectAt<FireObject>(torch.Cell);
            if (objectAtCell is not null)
                Level.Controller.RemoveObjectFromGridAndLevel(objectAtCell);
        }

        // The Autonimo is always created fresh from the QuestAsset each time the quest resets. Take the latest list of
        // behavior settings from the asset and recreate the Autonimo object.
        if (ActualAutonimo is not null && !ActualAutonimo.WasDestroyedOrTransformed)
            ActualAutonimo.DestroyImmediate();
        
        ActualAutonimo = null;
        
        var autonimo = QuestAsset.SelectedAutonimo.GetObject(Island.OriginalGrid);
        var actualAutonimo = new CharacterObject(autonimo.CharacterId, autonimo.VariantId)
        {
            ForceHeuristicBehaviour = autonimo.ForceHeuristicBehaviour,
            HeuristicBehaviour = autonimo.HeuristicBehaviour,
        };
        // If placement still fails after TryFixOverlaps, ActualAutonimo stays null and
        // RequiresQuestReset asks for another reset.
        if (Grid.PlaceOnImmediate(actualAutonimo, autonimo.Transform) ||
            TryFixOverlaps(actualAutonimo, autonimo.Cell) &&
            Grid.PlaceOnImmediate(actualAutonimo, autonimo.Transform))
        {
            ActualAutonimo = actualAutonimo;
        }

        // The torches are also generated fresh each time the quest resets.
        foreach (var torch in ActualTorches)
        {
            if (torch is not null && !torch.WasDestroyedOrTransformed)
                torch.DestroyImmediate();
        }
        ActualTorches.Clear();
        using (PooledList<TorchObject>.Acquire(out var torches))
        {
            QuestAsset.SelectedTorches.GetObjects(Island.OriginalGrid, torches);
            foreach (var torch in torches)
            {
                var actualTorch = new TorchObject
                {
                    VariantId = torch.VariantId
                };

                if (Grid.PlaceOnImmediate(actualTorch, torch.Transform) ||
                    TryFixOverlaps(actualTorch, torch.Cell) &&
                    Grid.PlaceOnImmediate(actualTorch, torch.Transform))
                {
                    ActualTorches.Add(actualTorch);
                }
            }
        }
        // The Tools are also created fresh each time the quest resets
        foreach (var actualTool in ActualTools)
        {
            if (actualTool is not null && !actualTool.WasDestroyedOrTransformed)
                actualTool.DestroyImmediate();
        }
        ActualTools.Clear();
        using (PooledList<GridObject>.Acquire(out var tools))
        {
            QuestAsset.SelectedTools.GetObjects(Island.OriginalGrid, tools);
            foreach (var tool in tools)
            {
                // CreateObject builds an object of the original tool's type, so mixed tool types
                // are recreated correctly.
                var actualTool = tool.Info.CreateObject();
                actualTool.VariantId = tool.VariantId;
                if (Grid.PlaceOnImmediate(actualTool, tool.Transform) ||
                    TryFixOverlaps(actualTool, tool.Cell) &&
                    Grid.PlaceOnImmediate(actualTool, tool.Transform))
                {
                    ActualTools.Add(actualTool);
                }
            }
        }
    }

    /// <summary>
    ///     Initiates <see cref="Complete"/> when all torches are lit.
    /// </summary>
    public override void OnAfterStep()
    {
        base.OnAfterStep();

        if (State != QuestStates.InProgress) return;
        
        // It is fine if characters who weren't in the original list of select characters fire the quest as complete
        if (Progress.IsGreaterThanOrApproxEqualTo(1))
            Complete(null);
    }

    public override bool RequiresQuestReset()
    {
        // Reset conditions:
        // - All the characters in the quest are helpless
        if (Characters.TrueForAll(it => it?.Character is { IsHelpless: true }))
            return true;

        // - All the tools have been destroyed
        if (ActualTools.TrueForAll(it => it is null || it.WasDestroyedOrTransformed))
            return true;

        // - The Autonimo doesn't exist
        if (ActualAutonimo is null)
            return true;
        
        // - A tool or a torch is missing
        if (ActualTools.Count < QuestAsset.SelectedTools.List.Count ||
            ActualTorches.Count < QuestAsset.SelectedTorches.List.Count)
            return true;
        
        return false;
    }
}
