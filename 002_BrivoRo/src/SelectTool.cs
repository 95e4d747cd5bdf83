/*
 * Selects, drags, rotates and deletes objects in the level editor through the base tool's object
 * targeting. Clicks select objects or cycle through stacked ones and focus the camera. A drag
 * starts on the targeted editable object, follows the target tile while the pointer moves, and
 * completes on release; a secondary click rotates the dragged object meanwhile. While the dragger
 * reports a drag, RaycastType switches to tiles, so Target tracks the cell under the cursor rather
 * than an object. With no drag active, a secondary click deletes the targeted editable object.
 */
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity.GridEditor;

[System.Serializable]
public class SelectTool : LevelEditorTool
{
    private GridObjectDragger Dragger => LevelEditor.Dragger;

    public override RaycastTypes RaycastType => LevelEditor.Dragger.IsDragging ? RaycastTypes.Tile : RaycastTypes.Object;
    public override LevelEditorTools ToolType => LevelEditorTools.Select;

    protected override bool OnInteract(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast, GridPointerInteraction.MouseButtons pointerIndex)
    {
        using var bufferMarker = PooledList<GridObjectBehaviour>.Acquire();
        switch (gesture)
        {
            case GridPointerInteraction.Gestures.Click
                when (pointerIndex == GridPointerInteraction.MouseButtons.Primary && !raycast.DidHitUI):
                return OnLeftClick(ref raycast);

            case GridPointerInteraction.Gestures.Click
                when (pointerIndex == GridPointerInteraction.MouseButtons.Secondary && !raycast.DidHitUI):
                return OnRightClick(ref raycast);

            case GridPointerInteraction.Gestures.DragStart
                when !raycast.DidHitUI:
                return OnDragStart(ref raycast);

            // Move and release are handled even over UI, so a drag that ends over a panel still
            // completes.
            case GridPointerInteraction.Gestures.DragMove:
                return OnDragMove(ref raycast);

            case GridPointerInteraction.Gestures.DragRelease:
                return OnDragRelease();
        }
        return false;
    }

    private static bool Filter(GridObjectBehaviour it) =>
        it is {isActiveAndEnabled: true} &&
        it.GridObject is {IsOnGrid: true} &&
        LevelEditor.Instance.CanEdit(it);

    private bool OnDragRelease()
    {
        // A release with no drag in progress is not consumed.
        if (!Dragger.IsDragging)
            return false;

        // The behaviour is read before OnDragCompleted so that its type can be logged with the
        // completion result.
        var behaviour     = Dragger.DraggedObjectBehaviour;
        var didMoveOthers = Dragger.OnDragCompleted();

        Analytics.ObjectDragEnded(behaviour.GridObject.TypeId, didMoveOthers);

        return true;
    }

    private bool OnDragMove(ref GridRaycaster.Result raycast)
    {
        if (Dragger.IsDragging && Target != null)
            Dragger.OnDragUpdated(Target.Value.Cell.X0Z);

        // The return value reports whether a drag is active, so a move without a drag is not
        // consumed.
        return Dragger.IsDragging;
    }

    private bool OnDragStart(ref GridRaycaster.Result raycast)
    {
        GridObjectBehaviour behaviour = Target?.ObjectBehaviour;

        if (behaviour == null)
            return false;

        if (!LevelEditor.CanEdit(behaviour))
            return false;

        // Starting a drag clears the camera focus and selects the object, then passes the current
        // cell to the dragger once.
        Dragger.OnDragStarted(behaviour.GridObject);
        LevelEditor.CameraController.Focus(null);
        LevelEditor.GridSelection.Select(behaviour.GridObject.InstanceId);
        Analytics.ObjectDragStarted(behaviour.GridObject.TypeId);
        Dragger.OnDragUpdated(Target.Value.Cell.X0Z);
        return true;
    }
    
    private bool OnLeftClick(ref GridRaycaster.Result raycast)
    {
        var previousObject = LevelEditor.GridSelection.CurrentBehaviour;
        var currentObject  = Target?.ObjectBehaviour;

        // Clicking empty space clears the selection and focus; the click counts as handled only if
        // something had been selected.
        if (currentObject == null)
        {
            LevelEditor.GridSelection.SelectNull();
            LevelEditor.CameraController.Focus(null);
            return previousObject != null;
        }

        // Clicking the already selected object cycles to the next candidate under the cursor, so
        // stacked objects can be reached.
        if (previousObject == currentObject)
        {
            Target = CycleInteractionTarget(ref raycast);
            currentObject = Target?.ObjectBehaviour;
        }

        LevelEditor.UnlockItem(currentObject);
        EditorPrefUtils.SelectObject(currentObject);

        // Example: a second click on a cell holding one object cycles back to the same object, so
        // with camera movement enabled the camera focuses on it; after cycling to a different
        // object, that object is selected instead.
        if (LevelEditor.GridSelection.CurrentBehaviour == currentObject && UIState.Instance.IsCameraMoveEnabled)
            LevelEditor.CameraController.Focus(currentObject, 0);
        else
            LevelEditor.GridSelection.Select(currentObject);

        Analytics.ObjectSelected(currentObject.GridObject.TypeId);

        return true;
    }

    private bool OnRightClick(ref GridRaycaster.Result raycast)
    {
        // During a drag, the secondary button rotates the object instead of deleting it.
        if (Dragger.IsDragging)
        {
            Dragger.RotateTarget();
            return true;
        }

        if (Target?.ObjectBehaviour == null)
            return false;

        if (!LevelEditor.CanEdit(Target.Value.ObjectBehaviour))
            return false;

        LevelEditor.DeleteTarget(Target.Value.ObjectBehaviour);
        return true;
    }
}
