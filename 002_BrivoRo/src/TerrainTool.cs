/*
 * Raises the floor height of the targeted tile on a primary click and lowers it on a secondary
 * click, logging analytics and playing a sound at the cell's floor position. Heights are nullable:
 * raising a null height gives 0, lowering 0 gives null, and raising stops at
 * LevelEditor.MaxLevelHeight. Outside the Unity editor, cells holding obstacles are refused.
 */
using BrivoRo.Animo.Objects.Obstacle;
using UnityEngine;

[System.Serializable]
public class TerrainTool : LevelEditorTool
{
    public override LevelEditorTools ToolType => LevelEditorTools.Terrain;
    public override RaycastTypes     RaycastType => RaycastTypes.Tile;
    
    protected override bool OnInteract(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast, GridPointerInteraction.MouseButtons pointerIndex)
    {
        switch (gesture)
        {
            case GridPointerInteraction.Gestures.Click when pointerIndex == GridPointerInteraction.MouseButtons.Primary && !raycast.DidHitUI:
                return OnLeftClick(raycast);

            case GridPointerInteraction.Gestures.Click when pointerIndex == GridPointerInteraction.MouseButtons.Secondary && !raycast.DidHitUI:
                return OnRightClick(raycast);
        }
        return false;
    }

    private bool OnLeftClick(GridRaycaster.Result raycast)
    {
        if (Target == null)
            return false;

        var cell = Target.Value.Cell;
        // Outside the Unity editor, obstacle cells are left unchanged.
        if (!Application.isEditor && Grid.GetObjectAt<ObstacleObject>(cell) != null)
            return false;
        Analytics.BlockAdded();
        AudioManager.PlaySound(PrefabLibrary.Instance.RaiseBlockSfx, Level.View.CellToWorldGroundPosition(cell, GroundCoordinateTypes.Floor));
        var oldHeight = Grid.GetFloorHeight(cell);
        // Example: height 2 becomes 3, and a cell with a null height becomes 0.
        int? newHeight = oldHeight != null ? oldHeight + 1 : 0;
        // Above the cap the click is still consumed; the sound and analytics have already fired,
        // but the height is unchanged.
        if (newHeight > LevelEditor.MaxLevelHeight) return true;
        Level.Controller.TrySetFloorHeight(cell, newHeight);
        return true;
    }

    private bool OnRightClick(GridRaycaster.Result raycast) {
        if (Target == null) return false;

        var cell = Target.Value.Cell;
        if (!Application.isEditor && Grid.GetObjectAt<ObstacleObject>(cell) != null)
            return false;
        Analytics.BlockLowered();
        AudioManager.PlaySound(PrefabLibrary.Instance.LowerBlockSfx, Level.View.CellToWorldGroundPosition(cell, GroundCoordinateTypes.Floor));
        var oldHeight = Grid.GetFloorHeight(cell);
        // Example: 1 becomes 0, and 0 becomes -1, which is then turned into null; a null height
        // stays null through the subtraction.
        int? newHeight = oldHeight - 1;
        if (newHeight < 0) newHeight = null;
        Level.Controller.TrySetFloorHeight(cell, newHeight);
        return true;
    }
}
