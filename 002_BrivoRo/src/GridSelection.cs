/*
 * Tracks the editor's single selected grid object by instance id and keeps a world-space indicator
 * over it. Initialize must receive the editor before Update or Select run. Update then polls every
 * frame for a replaced grid or level, reapplies or clears the selection accordingly, drops an
 * object that was destroyed or transformed, and repositions the marker. Select is where Current
 * and the behaviours' selected flags change.
 */
using System;
using BrivoRo.Animo;
using UnityEngine;

[Serializable]
public class GridSelection
{
    private LevelEditor _editor;
    [ReadOnly]
    public Guid? Current;

    [SerializeField]
    private Transform SelectionIndicator;

    /// <summary>
    /// Weak references remember the last seen grid and level for comparison only. A target that has
    /// been collected comes back as null and so counts as a change.
    /// </summary>
    private readonly WeakReference<VoxelGrid> _lastGrid = new WeakReference<VoxelGrid>(null);
    private readonly WeakReference<Level> _lastLevel = new WeakReference<Level>(null);

    public GridObject CurrentGridObject => !Current.HasValue || Level == null ? null : Level.Grid.GetObjectById(Current.Value);
    public GridObjectBehaviour CurrentBehaviour => !Current.HasValue || Level == null ? null : Level.Controller.GetObjectBehaviour(Current.Value, false);

    private Level Level => _editor ? _editor.Level : default;
    private VoxelGrid Grid => Level ? Level.Grid : default;

    public void Initialize(LevelEditor editor)
    {
        _editor = editor;
        OnGridChanged(editor.Level);
    }

    public bool Select(GridObjectBehaviour behaviour) => Select(behaviour?.GridObject.InstanceId);
    public bool Select(GridObject obj) => Select(obj?.InstanceId);
    public bool SelectCharacter(int? characterId) => Select(Grid?.GetCharacter(characterId)?.InstanceId);
    public bool SelectNull() => Select(default(Guid?));

    /// <summary>
    /// Returns true whenever an id is stored, even if no behaviour is found for it. A null id
    /// clears the selection and returns false. A missing level, or a non-character object the
    /// editor refuses, also returns false and leaves the selection unchanged.
    /// </summary>
    public bool Select(Guid? instanceId)
    {
        if (null == Level) return false;

        var currentBehaviour = CurrentBehaviour;
        var newBehaviour = instanceId.HasValue ? Level.Controller.GetObjectBehaviour(instanceId.Value, false) : null;

        // Characters can always be selected, other objects only if they can be edited
        if (newBehaviour is not null && newBehaviour is not CharacterBehaviour)
            if (!_editor.CanEdit(newBehaviour)) return false;

        Current = instanceId;

        // The old behaviour is looked up before Current changes so its flag can be cleared.
        // Reselecting the same id clears the flag and then sets it again.
        if (currentBehaviour) currentBehaviour.SetIsSelected(false);
        if (newBehaviour) newBehaviour.SetIsSelected(true);

        UpdateMarker();

        return instanceId.HasValue;
    }

    public void Update()
    {
        // Poll if the grid has changed
        _lastGrid.TryGetTarget(out var grid);
        // A new grid reruns Select on the stored id, which puts the selected flag on the matching
        // behaviour in that grid.
        if (Grid != grid)
        {
            _lastGrid.SetTarget(Grid);
            OnGridChanged(Level);
        }

        _lastLevel.TryGetTarget(out var level);
        if (Level != level)
        {
            // A level change clears the selection before the new level is remembered.
            SelectNull();
            _lastLevel.SetTarget(Level);
        }

        // Select the null element if the current item is destroyed
        if (CurrentGridObject?.WasDestroyedOrTransformed ?? false)
        {
            SelectNull();
        }

        UpdateMarker();
    }

    private void UpdateMarker()
    {
        var worldPos = GetWorldPosition();
        SelectionIndicator.gameObject.SetActive(worldPos.HasValue);
        if (worldPos.HasValue) SelectionIndicator.position = worldPos.Value;
    }

    private void OnGridChanged(Level level)
    {
        if (!level) return;
        Select(Current);
    }

    public Vector3? GetWorldPosition()
    {
        if (!Current.HasValue) return null;
        // The marker is hidden while the editor's dragger is dragging, and also while the object
        // is not on the grid.
        if (_editor.Dragger.IsDragging) return null;

        var instance = CurrentGridObject;
        if (instance?.IsOnGrid != true) return null;
        return Level.View.CellToWorldGroundPosition(instance.Cell, GroundCoordinateTypes.Floor);
    }
}
