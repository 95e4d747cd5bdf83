using System;

using BrivoRo.Animo.Tools;

/// <summary>
/// Places the chosen character on a clicked tile, then switches back to the select tool with it
/// selected.
/// </summary>
[Serializable]
public class CharacterTool : LevelEditorTool
{
    public override LevelEditorTools ToolType => LevelEditorTools.Character;

    public int? CharacterIdToPlace { get; set; }

    public override RaycastTypes RaycastType => RaycastTypes.Tile;

    protected override bool OnInteract(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast,
        GridPointerInteraction.MouseButtons pointerIndex)
    {
        if (CharacterIdToPlace == null) return false;

        if (gesture != GridPointerInteraction.Gestures.Click) return false;

        if (!Target.HasValue) return false;

        var cell = Target.Value.Cell;

        if(Level.LevelType == LevelTypes.QuestIsland)
        {            
            // On quest islands the character is first taken off any other island, so it exists in
            // one place only; a tile it can't be placed on leaves it where it is.
            if (!Grid.CanPlace(BrivoRo.Animo.Constants.TypeIds.UI_Character, cell)) return false;
            LevelManager.RemoveAgentFromIsland(CharacterIdToPlace!.Value);
        }

        var behaviour = Level.Controller.TryAddCharacterToGridAndLevel(CharacterIdToPlace!.Value, cell.ToSurfaceTransform(Grid), true);
        if (behaviour == null) return false;

        // Cleared only after a successful placement, so a failed click keeps the choice for
        // another try.
        CharacterIdToPlace = null;
        Analytics.CharacterAdded(behaviour.Character.CharacterId);
        LevelEditor.SetTool(LevelEditorTools.Select);
        LevelEditor.GridSelection.Select(behaviour);
        return true;
    }

    public override void OnDisable() => CharacterIdToPlace = null;

    public override void OnEnable()
    {
        base.OnEnable();

        if (Level == null)
        {
            LevelEditor.SetTool(LevelEditorTools.Select);
            return;
        }
        
        // Leave previous character ID alone if we have one
        if (CharacterIdToPlace == null)
        {
            // Otherwise, pick some character that isn't in the world right now
            foreach (var asset in PrefabLibrary.Instance.Characters)
            {
                if (!CommonSaveData.IsCharacterUnlocked(asset.Id)) continue;
                // Skips characters already on this grid or placed at another location.
                if ((Level.Grid.GetCharacter(asset.Id)) != null) continue;
                var (_, location) = LevelManager.GetAgentLocation(asset.Id);
                if (location is {})
                {
                    continue;
                }

                CharacterIdToPlace = asset.Id;
                break;
            }
        }

        // If there are no characters, default to the Select Tool
        if (CharacterIdToPlace == null)
        {
            LevelEditor.SetTool(LevelEditorTools.Select);
        }
    }
}
