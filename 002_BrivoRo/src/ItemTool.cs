/*
 * Places the item chosen from a ten-slot item bar onto the targeted tile on a primary click, and
 * deletes objects on a secondary click. The bar list comes from CommonSaveData on every access of
 * ItemList. Initialize seeds the list when it is short, empties slots holding locked items and
 * writes it back; Update calls SetSize with ItemCount each frame; OnDisable saves the list again.
 * Placement first clears or refuses conflicting occupants through HandleOverlaps, then asks the
 * level controller to add the item.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Obstacle;
using BrivoRo.Animo.Tools;
using UnityEngine;

[System.Serializable]
public class ItemTool : LevelEditorTool
{
    /// <summary>
    /// Number of item bar slots; Initialize, Update and OnDisable all size or save the list with
    /// it.
    /// </summary>
    public const int ItemCount = 10;

    public override LevelEditorTools ToolType => LevelEditorTools.Item;
    public override RaycastTypes     RaycastType => RaycastTypes.Tile;

    public int ItemIndex { get; set; }
    
    /// <summary>
    /// Null when the current slot is empty; ItemIndex must lie within the list or the indexer
    /// throws.
    /// </summary>
    public ItemVariantId? ItemToPlace     => ItemList[ItemIndex];
    public List<ItemVariantId?> ItemList => CommonSaveData.GetItemBarItems();

    public override void Update()
    {
        base.Update();

        // Runs after the base refresh, so the list read by OnLeftClick and SetItemAtCurrentSlot
        // has been passed through SetSize with ItemCount first.
        ItemList.SetSize(ItemCount);
    }

    public override void Initialize(LevelEditor levelEditor)
    {
        base.Initialize(levelEditor);

        // A short list is rebuilt entirely: slot 0 gets a cactus with variant 0, followed by nine
        // empty slots, giving ten entries.
        if (ItemList.Count < ItemCount)
        {
            ItemList.Clear();
            ItemList.Add(new ItemVariantId(TypeIds.Cactus, 0));
            for (int i = 0; i < ItemCount - 1; i++)
                ItemList.Add(null);
        }

        // Every slot whose item is not unlocked is emptied, so a saved bar cannot place locked
        // items; the result is written back at once.
        for (var i = 0; i < ItemList.Count; i++)
        {
            ItemVariantId? item = ItemList[i];
            if (!CommonSaveData.IsItemUnlocked(item)) 
                ItemList[i] = null;
        }
        CommonSaveData.SetItemBarItems(ItemList, ItemCount);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        
        CommonSaveData.SetItemBarItems(ItemList, ItemCount);
    }

    protected override bool OnInteract(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast, GridPointerInteraction.MouseButtons pointerIndex)
    {
        switch (gesture)
        {
            // Only clicks that did not land on UI act; every other gesture or button returns
            // false.
            case GridPointerInteraction.Gestures.Click when pointerIndex == GridPointerInteraction.MouseButtons.Primary && !raycast.DidHitUI:
                return OnLeftClick(ref raycast);
            
            case GridPointerInteraction.Gestures.Click when pointerIndex == GridPointerInteraction.MouseButtons.Secondary && !raycast.DidHitUI:
                return OnRightClick(ref raycast);
        }
        return false;
    }

    private bool OnLeftClick(ref GridRaycaster.Result raycast)
    {
        // An empty slot or a Default item places nothing.
        if (ItemToPlace == null || ItemToPlace.Value.Item == TypeIds.Default)
            return false;
        if (Target == null)
            return false;

        Vec2Int cell = Target.Value.Cell;
        // Outside the Unity editor, cells holding an obstacle cannot receive items.
        if (!Application.isEditor && Grid.GetObjectAt<ObstacleObject>(cell) != null)
            return false;

        TypeIds           itemId            = ItemToPlace.Value.Item;
        // Conflicting objects are removed first; placement stops if a character occupies the cell
        // and the item cannot overlap the player.
        if (!HandleOverlaps(itemId, cell))
            return false;

        ItemVariantId      itemVariantId     = ItemToPlace.Value;
        GridObjectBehaviour curBehavior       = Level.Controller.TryAddItemToGridAndLevel(itemVariantId, cell.ToSurfaceTransform(Grid), true);
        var                 successfulBuild   = curBehavior != null;

        // Analytics are recorded only when the controller returned a behaviour, but the click
        // counts as handled either way.
        if (successfulBuild)
            Analytics.PlacedObject(itemVariantId.Item);

        return true;
    }

    private bool OnRightClick(ref GridRaycaster.Result raycast)
    {
        // On quest islands, deletion is allowed only in dev mode.
        if (Level.LevelType == LevelTypes.QuestIsland && !EditorPrefUtils.IsDevMode)
            return false;

        // An object hit directly by the ray is deleted before the targeted cell is considered.
        if (raycast.HitObjectBehaviour != null)
        {
            LevelEditor.DeleteTarget(raycast.HitObjectBehaviour);
            return true;
        }

        if (Target == null)
            return false;

        // Otherwise the object on the target tile, if it has a behaviour, is deleted.
        var gridObject = Grid.GetObjectAt(Target.Value.Cell);
        var behaviour = Level.Controller.GetObjectBehaviour(gridObject);
        if (behaviour != null)
        {
            LevelEditor.DeleteTarget(behaviour);
            return true;
        }

        return false;
    }

    private bool HandleOverlaps(TypeIds itemId, Vec2Int position)
    {
        // When the item can be placed as is, nothing is removed.
        if (!Grid.CanPlace(itemId, position))
        {
            if (Grid.GetObjectAt<BrivoRo.Animo.Objects.Character.CharacterObject>(position) != null && 
                !Grid.CanOverlap(itemId, TypeIds.Player)) return false;
            
            // Iterates a pooled copy so that removals do not alter the collection being walked;
            // the copy is released at the end of the scope.
            using var pooledObjects = Grid.GetObjectsAt(position).GetPooledCopy();
            foreach (var it in pooledObjects.List)
            {
                // Each occupant that the new item cannot overlap is removed immediately.
                if (!Grid.CanOverlap(it.TypeId, itemId))
                    Grid.RemoveFromGridImmediate(it);
            }
        }
        return true;
    }

    public void SetItemAtCurrentSlot(ItemVariantId itemVariantId)
    {
        // A non-Default item also becomes the remembered variant for its type in save data, then
        // fills the current slot.
        if (itemVariantId.Item != TypeIds.Default)
            CommonSaveData.SetTitularItemVariant(itemVariantId.Item, itemVariantId.VariantIndex);
            
        ItemList[ItemIndex] = itemVariantId;
    }
}
