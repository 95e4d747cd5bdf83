/*
 * Runs a quest in which a character must slash one chosen autonimo character. OnInitialize binds
 * the autonimo and tools named by the quest asset to objects on the live grid. OnAfterStep
 * completes the quest when a participant's successful slash targets that autonimo, and OnComplete
 * then defeats it. OnReset rebuilds tools and autonimo from the island's original grid, and
 * RequiresQuestReset asks for that rebuild once the quest can no longer be finished.
 */
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;


public class ChopAutonimoQuestBehaviour : QuestBehaviour<ChopAutonimoQuest>
{
    /// <summary>
    /// Progress has only two levels: 0.5 when the first participant holds an axe, otherwise 0.
    /// Completion itself comes from OnAfterStep, not from this value.
    /// </summary>
    protected override float CalculateProgress()
    {
        if (Characters.Count == 0) return 0;
        var chopper = Characters[0];
        if (chopper == null) return 0;
        var axe = chopper.Character.HeldObject as AxeObject;
        if (!(axe is AxeObject)) return 0f;
        return 0.5f;
    }

    public readonly List<GridObject> ActualTools = new();

    /// <summary>
    /// Left null when placement fails in OnReset, which makes RequiresQuestReset return true.
    /// </summary>
    public CharacterObject ActualAutonimo { get; set; }

    public override void OnInitialize()
    {
        base.OnInitialize();
        ActualAutonimo = QuestAsset.SelectedAutonimo.GetObject(Grid);
        QuestAsset.SelectedTools.GetObjects(Grid, ActualTools);
    }

    public override void OnComplete()
    {
        base.OnComplete();
        var chopper = Level.Controller.GetCharacterBehaviour(ActualAutonimo);
        chopper?.Defeat();
    }

    public override void OnReset()
    {
        foreach (var tool in ActualTools)
        {
            if (tool is { WasDestroyedOrTransformed: false}) tool.DestroyImmediate();
        }
        ActualTools.Clear();

        using var originalToolsLease = PooledList<GridObject>.Acquire(out var originalTools);
        QuestAsset.SelectedTools.GetObjects(Island.OriginalGrid, originalTools);
        GridObject actualTool;
        foreach (var original in originalTools)
        {
            actualTool = original.Info.CreateObject();
            actualTool.VariantId = original.VariantId;
            // When direct placement fails, TryFixOverlaps clears the original cell and placement
            // is retried. A tool that still cannot be placed stays out of ActualTools, and
            // RequiresQuestReset detects this by count.
            if (Grid.PlaceOnImmediate(actualTool, original.Transform) ||
                TryFixOverlaps(actualTool, original.Cell) && 
                Grid.PlaceOnImmediate(actualTool, original.Transform))
                ActualTools.Add(actualTool);
        }

        if (ActualAutonimo is { WasDestroyedOrTransformed: false })
            ActualAutonimo.DestroyImmediate();
        ActualAutonimo = null;
        var npcOriginal = QuestAsset.SelectedAutonimo.GetObject(Island.OriginalGrid);
        var npcActual = new CharacterObject(npcOriginal.CharacterId, npcOriginal.VariantId)
        {
            ForceHeuristicBehaviour = npcOriginal.ForceHeuristicBehaviour,
            HeuristicBehaviour = npcOriginal.HeuristicBehaviour
        };
        var freePosAnimo = QuestAsset.FreeAutonimoPos.ToAnimo();
        // The new autonimo is first placed at the quest's free position. The fallback clears
        // overlaps at the original cell and then uses the original transform instead.
        if (Grid.PlaceOnImmediate(npcActual, freePosAnimo.XZ) ||
            TryFixOverlaps(npcActual, npcOriginal.Cell) &&
            Grid.PlaceOnImmediate(npcActual, npcOriginal.Transform))
            ActualAutonimo = npcActual;

    }

    public override void OnAfterStep()
    {
        base.OnAfterStep();
        if (State != QuestStates.InProgress) return;

        CharacterBehaviour finished = null;

        foreach (var character in Characters)
        {
            if (character == null) continue;
            var animoCharacter = character.Character;
            if (animoCharacter.Grid == null) continue;
            var grid = animoCharacter.Grid;
            var slashIntent = animoCharacter.FindCausedIntent<SlashIntent>(grid);
            if (!(slashIntent is { DidSucceed: true })) continue;

            // If several characters hit the autonimo in one step, the last one in the list is
            // credited.
            if (slashIntent.UseTarget == ActualAutonimo)
                finished = character;
        }
        if (finished != null) Complete(finished);
    }

    public override bool RequiresQuestReset()
    {
        // TrueForAll is true on an empty list, so having no participants also forces a reset. A
        // null entry counts as not helpless.
        if (Characters.TrueForAll(it => it?.Character?.IsHelpless ?? false)) return true;
        if (ActualTools.Count < QuestAsset.SelectedTools.List.Count) return true;
        if (ActualAutonimo == null) return true;
        // An empty tool list also satisfies TrueForAll.
        if (ActualTools.TrueForAll(it => it != null && it.WasDestroyedOrTransformed)) return true;
        return false;
    }
}
