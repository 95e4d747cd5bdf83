using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Flower;
using BrivoRo.Animo.Objects.WaterGun;
using BrivoRo.Animo.Objects.WiltedFlower;
using BrivoRo.Animo.Tools;

/// <summary>
///     <see cref="QuestBehaviour"/> for <see cref="GiftFlowerToAutonimoQuest"/> (for TITLE-TBD level only).
/// </summary>
/// <remarks>
///     There is a case in testing where the level gets stuck due to this quest never being completed. As follows:
///     - Autonimo robot takes damage from a wilted flower, becomes helpless
///     - Player uses the flower they're carrying to revive autonimo
///     - This completes the autonimo flower gift quest
///     - Meanwhile the wilted flowers reset such that they attack Autonimo again, it becomes helpless
///     - Player kills autonimo
///     - Level resets, quest resets, but never gets completed again because player already killed autonimo
/// </remarks>
public class GiftFlowerToAutonimoQuestBehaviour : QuestBehaviour<GiftFlowerToAutonimoQuest>
{
    /// <summary> The Autonimo to use for the quest. May be different from <see cref="QuestAsset"/>'s version. </summary>
    public CharacterObject ActualAutonimo { get; private set; }

    /// <summary>
    /// Rebuilt on every reset from the asset's selection on the original grid, so entries are the
    /// placed copies, not the asset's objects.
    /// </summary>
    public readonly List<WiltedFlowerObject> ActualWiltedFlowers = new();
    public readonly List<WaterGunObject> ActualWaterGuns = new();

    /// <summary>
    ///     A fake progress is returned until the Character has a <see cref="FlowerObject"/> released to complete the
    ///     quest. <see cref="OnAfterStep"/> handles the actual conditions for the quest's completion.
    /// </summary>
    protected override float CalculateProgress()
    {
        // With no characters there is nobody who could be holding a flower, so progress stays at
        // zero.
        if (Characters.Count == 0)
            return 0;
        
        var character = Characters[0];
        if (character == null)
            return 0;

        // Holding a flower reports half progress; the other half is only ever reached by
        // completing in OnAfterStep.
        if (character.Character.HeldObject is not FlowerObject)
            return 0;

        return 0.5f;
    }

    public override void OnInitialize()
    {
        base.OnInitialize();

        // In play mode and editor preview, initialize the level with the actual quest objects
        QuestAsset.SelectedWiltedFlowers.GetObjects(Grid, ActualWiltedFlowers);
        QuestAsset.SelectedWaterGuns.GetObjects(Grid, ActualWaterGuns);
        // Reads from the live Grid, so it may be null if the selected Autonimo is not present
        // there.
        ActualAutonimo = QuestAsset.SelectedAutonimo.GetObject(Grid);
    }

    public override void OnComplete()
    {
        base.OnComplete();

        var autonimoCharacter = Level.Controller.GetCharacterBehaviour(ActualAutonimo);
        autonimoCharacter?.Defeat();
    }

    public override void OnReset()
    {
        // Remove any remaining wilted flowers. Unulike the rabbits on the title screen, the original set of wilted
        // flowers could have changed. So we want to destroy/transform any original flowers and then make a copy of the
        // latest version of the wilted flowers from the QuestAsset.
        foreach (var wiltedFlower in ActualWiltedFlowers)
        {
            // A flower that already transformed is gone itself, so only what it became is removed,
            // and only if that is still alive.
            if (wiltedFlower is not null && wiltedFlower.WasDestroyedOrTransformed)
            {
                var transformedInto = wiltedFlower.TransformedInto;
                if (transformedInto is not null && !transformedInto.WasDestroyedOrTransformed)
                    transformedInto.DestroyImmediate();
            }
            else if (wiltedFlower is not null && !wiltedFlower.WasDestroyedOrTransformed)
                wiltedFlower.DestroyImmediate();
        }
        // Cleared before repopulating so the list only holds copies placed by this reset.
        ActualWiltedFlowers.Clear();
        using (PooledList<WiltedFlowerObject>.Acquire(out var wiltedFlowers))
        {
            QuestAsset.SelectedWiltedFlowers.GetObjects(Island.OriginalGrid, wiltedFlowers);
            foreach (var wiltedFlower in wiltedFlowers)
            {
                var actualWiltedFlower = new WiltedFlowerObject
                {
                    VariantId = wiltedFlower.VariantId
                };

                // Placement is tried once, and again after TryFixOverlaps clears the cell; a
                // flower that still cannot be placed is left out of the list.
                if (Grid.PlaceOnImmediate(actualWiltedFlower, wiltedFlower.Transform) ||
                    TryFixOverlaps(actualWiltedFlower, wiltedFlower.Cell) &&
                    Grid.PlaceOnImmediate(actualWiltedFlower, wiltedFlower.Transform))
                {
                    ActualWiltedFlowers.Add(actualWiltedFlower);
                }
            }
        }
        // Same as for wilted flowers, the original list of WaterGunObject could have changed
        foreach (var waterGun in ActualWaterGuns)
        {
            if (waterGun is not null && !waterGun.WasDestroyedOrTransformed)
                waterGun.DestroyImmediate();
        }
        ActualWaterGuns.Clear();
        using (PooledList<WaterGunObject>.Acquire(out var waterGuns))
        {
            QuestAsset.SelectedWaterGuns.GetObjects(Island.OriginalGrid, waterGuns);
            foreach (var waterGun in waterGuns)
            {
                var actualWaterGun = new WaterGunObject
                {
                    VariantId = waterGun.VariantId,
                };

                if (Grid.PlaceOnImmediate(actualWaterGun, waterGun.Transform) ||
                    TryFixOverlaps(actualWaterGun, waterGun.Cell) &&
                    Grid.PlaceOnImmediate(actualWaterGun, waterGun.Transform))
                {
                    ActualWaterGuns.Add(actualWaterGun);
                }
            }
        }
        // The Autonimo is always created fresh from the QuestAsset each time the quest resets. Take the latest list of
        // behavior settings from the asset and recreate the Autonimo object.
        if (ActualAutonimo is not null && !ActualAutonimo.WasDestroyedOrTransformed)
            ActualAutonimo.DestroyImmediate();
        
        ActualAutonimo = null;
        
        var autonimo = QuestAsset.SelectedAutonimo.GetObject(Island.OriginalGrid);
        // A new object is built instead of reusing the original so the original grid's Autonimo is
        // never placed or mutated.
        var actualAutonimo = new CharacterObject(autonimo.CharacterId, autonimo.VariantId)
        {
            ForceHeuristicBehaviour = autonimo.ForceHeuristicBehaviour,
            HeuristicBehaviour = autonimo.HeuristicBehaviour,
        };
        // Both attempts place by Transform, so the copy keeps the original's facing.
        if (Grid.PlaceOnImmediate(actualAutonimo, autonimo.Transform) ||
            TryFixOverlaps(actualAutonimo, autonimo.Cell) &&
            Grid.PlaceOnImmediate(actualAutonimo, autonimo.Transform))
        {
            // Stays null when both placements fail, which makes RequiresQuestReset ask for another
            // reset.
            ActualAutonimo = actualAutonimo;
        }
    }

    /// <summary>
    ///     Initiates <see cref="Complete"/> when the Autonimo has its helpless state cleared from receiving a flower from
    ///     the player.
    /// </summary>
    public override void OnAfterStep()
    {
        base.OnAfterStep();

        // Completion is only checked while in progress, so an already completed or failed quest is
        // never completed twice.
        if (State != QuestStates.InProgress) return;

        // The character whose gift completed the quest, handed to Complete.
        CharacterBehaviour? completer = null;
        bool foundCompleter = false;
        // Quest can be completed by any character
        foreach (var character in Characters.ToList())
        {
            if (character == null) continue;

            var characterObject = character.Character;
            if (characterObject.Grid is not { } grid)
                continue;

            var intent = characterObject.FindCausedIntent<GiftIntent>(grid);
            if (intent is not
                {
                    // Only a successful gift of a flower-typed object counts; any other gift
                    // result or source is ignored.
                    DidSucceed: true,
                    Result: GiftIntent.Results.CycleNormal or GiftIntent.Results.CycleCompleting,
                    Source: { TypeId: Constants.TypeIds.Flower },
                })
                continue;
            
            // The gift must go to the current Autonimo copy; a gift to a previous, destroyed copy
            // does not count.
            if (intent.Receiver != ActualAutonimo)
                continue;

            completer = character;
            foundCompleter = true;
            break;
        }

        if (foundCompleter)
            Complete(completer);
    }
    public override bool RequiresQuestReset()
    {
        // Reset conditions:
        // - All the characters in the quest are helpless
        if (Characters.TrueForAll(it => it?.Character is { IsHelpless: true }))
            return true;

        // - The Autonimo doesn't exist, has been destroyed or is helpless
        if (ActualAutonimo is null || ActualAutonimo.WasDestroyedOrTransformed || ActualAutonimo.IsHelpless)
            return true;

        return false;
    }
}
