/*
 * Base for level editor tools: it turns the mouse raycast into a ToolTarget once per frame and
 * routes gestures to the subclass. Interact calls Update first. Update skips repeat calls within a
 * frame and reads the editor's mouse raycast. For object-raycasting tools it then collects
 * candidate behaviours under the cursor and keeps or picks an interaction target. OnInteract then
 * handles the gesture. Initialize must run before Update or any derived property, because
 * LevelManager, Grid and Level all go through the stored LevelEditor. CycleInteractionTarget steps
 * through the same candidate list to choose among stacked objects.
 */
using System.Collections.Generic;
using BrivoRo.Animo;

[System.Serializable]
public abstract class LevelEditorTool
{
    public LevelEditor LevelEditor { get; private set; } = null;
    public LevelManager LevelManager => LevelEditor.LevelManager;
    /// <summary>
    /// Uses the level's implicit bool conversion, so this is null when the manager has no level.
    /// </summary>
    public VoxelGrid Grid => LevelManager.Level ? LevelManager.Level.Grid : null;
    public Level Level => LevelManager.Level ? LevelManager.Level : null;

    /// <summary>
    /// Null while the view is being dragged or the ray missed the level; Update and
    /// CycleInteractionTarget recompute it.
    /// </summary>
    public ToolTarget? Target { get; protected set; }

    public CursorData DefaultCursorData;
    public abstract RaycastTypes RaycastType { get; }
    public abstract LevelEditorTools ToolType { get; }

    public virtual void Initialize(LevelEditor levelEditor)
    {
        LevelEditor = levelEditor;
    }

    public virtual void OnEnable()
    {
    }

    public bool Interact(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast, GridPointerInteraction.MouseButtons pointerIndex)
    {
        // Refreshing first gives OnInteract a Target for the current frame; if Update already ran
        // this frame, the call does nothing.
        Update();
        return OnInteract(gesture, ref raycast, pointerIndex);
    }

    protected abstract bool OnInteract(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result raycast, GridPointerInteraction.MouseButtons pointerIndex);

    /// <summary>
    /// Frame number of the last refresh; the initial -1 lets the first Update run.
    /// </summary>
    private int _lastInteractionFrame = -1;
    /// <summary>
    /// Chosen candidate, kept across frames while it stays under the cursor, so a cycled choice is
    /// not reset by the next refresh.
    /// </summary>
    private GridObjectBehaviour _interactionTarget = null;
    public List<GridObjectBehaviour> _interactionCandidates = new List<GridObjectBehaviour>();

    protected virtual bool CanInteractWith(GridObjectBehaviour behaviour) => behaviour != null && behaviour.isActiveAndEnabled;
    public virtual void OnDisable()
    {
    }

    public virtual void Update()
    {
        // Prevents the raycast and candidate work from running twice in one frame, for example
        // when Update and Interact both run.
        if (_lastInteractionFrame == UnityEngine.Time.frameCount)
            return;

        _lastInteractionFrame = UnityEngine.Time.frameCount;

        ref GridRaycaster.Result raycast = ref LevelEditor.Raycaster.GetMouseRaycast();

        _interactionCandidates.Clear();

        if (RaycastType == RaycastTypes.Object)
        {
            GetInteractionCandidates(ref raycast, _interactionCandidates);

            // A kept target that is no longer among the candidates is dropped, and the first
            // candidate replaces it.
            if (_interactionTarget != null && !_interactionCandidates.Contains(_interactionTarget))
                _interactionTarget = null;

            if (_interactionTarget == null && _interactionCandidates.Count > 0)
                _interactionTarget = _interactionCandidates[0];
        }
        else
        {
            // Tile tools never keep an object target.
            _interactionTarget = null;
        }

        Target = LevelEditor.GridInteraction.IsDraggingView ? null : ToolTarget.GetTarget(RaycastType, Level, ref raycast, _interactionTarget);
    }

    protected virtual int GetInteractionCandidates(ref GridRaycaster.Result raycast, List<GridObjectBehaviour> interactionCandidates)
    {
        if (Level == null)
            return 0;

        int   candidateCount = 0;
        // The directly hit behaviour, when interactable, is added first and so becomes the default
        // target.
        var objectUnderCursor = raycast.DidHitObject && CanInteractWith(raycast.HitObjectBehaviour) ? raycast.HitObjectBehaviour : null;
        if (objectUnderCursor != null)
        {
            // With a null list the method still counts candidates, so a caller can ask for the
            // count alone.
            interactionCandidates?.Add(objectUnderCursor);
            candidateCount++;
        }

        var gridCell = ToolTarget.GetRaycastCell(ref raycast);
        if (gridCell == null)
            return candidateCount;

        var surfaceObjects = Level.Grid.GetObjectsAt(gridCell.Value);
        // The directly hit object is not listed a second time if it also sits on the cell.
        foreach (var obj in surfaceObjects)
        {
            var behaviour = Level.Controller.GetObjectBehaviour(obj);
            if (behaviour == null || behaviour == objectUnderCursor)
                continue;
            if (!CanInteractWith(behaviour))
                continue;
            interactionCandidates?.Add(behaviour);
            candidateCount++;
        }

        return candidateCount;
    }

    protected virtual ToolTarget? CycleInteractionTarget(ref GridRaycaster.Result raycast)
    {
        if (_interactionCandidates.Count == 0)
        {
            _interactionTarget = null;
        }
        else if (_interactionTarget == null || _interactionCandidates.Count == 1)
        {
            _interactionTarget = _interactionCandidates[0];
        }
        else
        {
            // If the current target has left the list, IndexOf gives -1 and the step lands on
            // index 0.
            int index = _interactionCandidates.IndexOf(_interactionTarget);
            // Example: with candidates A, B and C and B current, index 1 gives (1 + 1) % 3 = 2, so
            // C is chosen; from C the index wraps to A.
            int next  = (index + 1) % _interactionCandidates.Count;
            _interactionTarget = _interactionCandidates[next];
        }

        Target = LevelEditor.GridInteraction.IsDraggingView ? null : ToolTarget.GetTarget(RaycastType, Level, ref raycast, _interactionTarget);
        return Target;
    }

    public virtual CursorData GetCursorData()
    {
        return DefaultCursorData;
    }
}
