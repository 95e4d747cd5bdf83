/*
 * Keeps a map from each grid object to the scene behaviour that shows it and reconciles that map
 * with the grid. SynchronizeObjects runs every frame and after a grid change: it spawns behaviours
 * for new grid objects and retires those whose objects left the grid, unless the level editor is
 * dragging them. Retired behaviours stay in a second map until the next BeforeStep, so lookups can
 * still reach objects removed since then. The add methods place the simulation object on the grid
 * first and register its behaviour only if it landed intact. The remove methods take the object
 * off the grid or destroy it, then unregister the behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo;

using Vec2Int = BrivoRo.Animo.Numerics.Vec2Int;

/// <summary>
/// Handles logic to put things on the grid
/// It should be the only one adding things to the grid or removing things from it.
/// </summary>
public class LevelController : MonoBehaviour
{
    public Level Level;

    public Transform ItemParent = null;
    public Transform CharacterParent = null;
    
    /// <summary>
    /// Live behaviours keyed by their grid object; Dictionary.Add in AddObjectToLevel throws if an
    /// object is registered twice.
    /// </summary>
    readonly Dictionary<GridObject, GridObjectBehaviour> _objectBehaviours = new Dictionary<GridObject, GridObjectBehaviour>();
    /// <summary>
    /// Filled by SynchronizeObjects with retired behaviours and emptied in BeforeStep.
    /// </summary>
    readonly Dictionary<GridObject, GridObjectBehaviour> _deletedThisStep = new Dictionary<GridObject, GridObjectBehaviour>();
    
    public Dictionary<GridObject, GridObjectBehaviour>.ValueCollection ObjectBehaviours => _objectBehaviours.Values;
    /// <summary>
    /// Filters the live behaviours by runtime type.
    /// </summary>
    public IEnumerable<CharacterBehaviour> Characters => ObjectBehaviours.OfType<CharacterBehaviour>();

    private PrefabLibrary PrefabLibrary => Level.PrefabLibrary;
    private VoxelGrid Grid => Level.Grid;
    private GridView GridView => Level.View;
    

    public void BeforeStep()
    {
        foreach (var behaviour in ObjectBehaviours)
        {
            behaviour.BeforeStep();
        }
        // Cleared after the behaviours' own BeforeStep, so those calls can still look up objects
        // removed since the previous step.
        _deletedThisStep.Clear();
    }

    public void AfterStep()
    {
        foreach (var behaviour in ObjectBehaviours)
        {
            behaviour.AfterStep();
        }
    }

    public void Update()
    {
        SynchronizeObjects();
    }
    
    public void SynchronizeObjects()
    {
        // Changes are gathered into pooled lists and applied after the loops, because changing
        // _objectBehaviours while enumerating it would throw.
        using var pooledToRemove = PooledList<GridObject>.Acquire();
        using var pooledToAdd = PooledList<GridObject>.Acquire();
        using var pooledToDispose = PooledList<GridObjectBehaviour>.Acquire();

        foreach (var (obj, behaviour) in _objectBehaviours)
        {
            var levelEditor = LevelEditor.Instance;
            // With no LevelEditor instance, nothing counts as dragged.
            var involvedInDrag = levelEditor != null && levelEditor.Dragger.IsInvolvedInDrag(behaviour.GridObject);
            
            // A dragged object may be off the grid for a while; its behaviour is kept so the drag
            // can finish.
            if (!Grid.Contains(obj) && !involvedInDrag)
                pooledToDispose.List.Add(behaviour); // Grid doesn't have the object that the behaviour does, get rid of it!
        }

        foreach (var gridObj in Grid.Objects)
        {
            if (!_objectBehaviours.ContainsKey(gridObj))
                pooledToAdd.List.Add(gridObj);
        }

        foreach (var gridObject in pooledToAdd.List)
        {
            // CharacterObject gets the character prefab, any other non-null object the generic
            // one, and a null entry throws.
            var behaviour = gridObject switch
            {
                CharacterObject characterObj => PrefabLibrary.SpawnCharacterBehaviour(characterObj),
                {} obj => PrefabLibrary.SpawnObjectBehaviour(obj),
                _ => throw new NotSupportedException($"GridObject Type ({gridObject.GetType()})Unsupported")
            };
            AddObjectToLevel(behaviour, false);
        }
        
        foreach (var behaviour in pooledToDispose.List)
        {
            RemoveObjectFromLevel(behaviour, false);
            // Recorded so lookups with includeObjectsDeletedThisStep still resolve it until the
            // next BeforeStep.
            _deletedThisStep.Add(behaviour.GridObject, behaviour);
        }
    }

    public GridObjectBehaviour GetObjectBehaviour(GridObject gridObject, bool includeObjectsDeletedThisStep = false) =>
        GetObjectBehaviour<GridObjectBehaviour>(gridObject, includeObjectsDeletedThisStep);

    public T GetObjectBehaviour<T>(GridObject gridObject, bool includeObjectsDeletedThisStep = false) where T : GridObjectBehaviour
    {
        if (gridObject == null) return default;
        
        // The cast throws if the stored behaviour is not a T; GetCharacterBehaviour uses the base
        // type with as, so it gets null instead.
        if (_objectBehaviours.TryGetValue(gridObject, out var behaviour)) return (T)behaviour;
        // The live map is checked first; the retired map is used only on request and only on a
        // miss.
        if (includeObjectsDeletedThisStep && _deletedThisStep.TryGetValue(gridObject, out behaviour)) return (T)behaviour;
        return default;
    }
    
    public CharacterBehaviour GetCharacterBehaviour(CharacterObject character, bool includeObjectsDeletedThisStep = false) => 
        GetObjectBehaviour(character, includeObjectsDeletedThisStep) as CharacterBehaviour;
    
    public GridObjectBehaviour GetItemBehaviour(GridObject item, bool includeObjectsDeletedThisStep = false) => 
        GetObjectBehaviour(item, includeObjectsDeletedThisStep);

    /// <summary>
    /// Only live behaviours are found here; retired ones are not searched.
    /// </summary>
    public CharacterBehaviour GetCharacterBehaviour(int? characterId)
    {
        CharacterObject characterObject = Grid.GetCharacter(characterId);
        if (characterObject == null) return null;
        if (_objectBehaviours.TryGetValue(characterObject, out var behaviour))
            return behaviour as CharacterBehaviour;
        return null;
    }

    public GridObjectBehaviour GetObjectBehaviour(BrivoRo.Animo.Constants.TypeIds typeLabel, bool includeObjectsDeletedThisStep = false)
    {
        // Resolves the type id through Grid.FindObject, then does the ordinary lookup, so a null
        // match returns null.
        GridObject gridObject = Grid.FindObject(it=> it.TypeId == typeLabel);
        return GetObjectBehaviour(gridObject, includeObjectsDeletedThisStep);
    }

    public void ClearObjects()
    {
        // Destroyed without OnRemovedFromLevel and without being recorded in _deletedThisStep.
        foreach (GridObjectBehaviour behaviour in _objectBehaviours.Values)
        {
            Destroy(behaviour.gameObject);
        }
        _objectBehaviours.Clear();
    }


    public GridObjectBehaviour GetObjectBehaviour(System.Guid id, bool includeObjectsDeletedThisStep = false)
    {
        GridObject gridObject = Grid.GetObjectById(id);
        return GetObjectBehaviour(gridObject, includeObjectsDeletedThisStep);
    }

    public CharacterBehaviour TryAddCharacterToGridAndLevel(int characterId, GridTransform targetPos, bool isUserSource = false)
    {
        // Placement is checked before spawning, so nothing is created for a blocked cell.
        if (!Grid.CanPlace(BrivoRo.Animo.Constants.TypeIds.UI_Character, targetPos.Cell)) 
            return null;
        var behaviour = PrefabLibrary.Instance.SpawnCharacterBehaviour(characterId);
        // The spawn animation plays only for user-initiated additions.
        if (isUserSource)
            behaviour.Animation.TriggerSpawn();
        return AddedOrDropped(behaviour, targetPos, isUserSource);
    }

    public GridObjectBehaviour TryAddItemToGridAndLevel(GridObject gridObject, GridTransform targetPos, bool isUserSource = false)
    {
        if (!Grid.CanPlace(gridObject, targetPos.Cell))
            return null;
        var behaviour = PrefabLibrary.Instance.SpawnObjectBehaviour(gridObject);

        if (behaviour == null)
        {
            AnimoLogger.LogWarning($"Could not create GridObject behaviour for {gridObject}");
            return null;
        }
        
        return AddedOrDropped(behaviour, targetPos, isUserSource);
    }

    public GridObjectBehaviour TryAddItemToGridAndLevel(ItemVariantId itemId, GridTransform targetPos, bool isUserSource = false)
    {
        if (!Grid.CanPlace(itemId.Item, targetPos.Cell))
            return null;
        var variant = PrefabLibrary.Instance.GetItemVariant(itemId);
        var gridObj = variant?.CreateSimulationInstance( Level.Grid);
        // A missing variant or a failed simulation instance returns null before any behaviour is
        // spawned.
        if (gridObj == null)
            return null;

        var behaviour = PrefabLibrary.Instance.SpawnObjectBehaviour(gridObj);
        if (behaviour == null)
            return null;

        return AddedOrDropped(behaviour, targetPos, isUserSource);
    }

    /// <summary>
    /// The behaviour once its object is placed and intact; not placed, or destroyed or transformed
    /// on placement, the unused behaviour is dropped and null returned.
    /// </summary>
    private T AddedOrDropped<T>(T behaviour, GridTransform targetPos, bool isUserSource) where T : GridObjectBehaviour
    {
        // Only the game object is destroyed here; any grid object left without a behaviour gets
        // one from the next SynchronizeObjects.
        if (TryAddObjectToGridAndLevel(behaviour, targetPos, isUserSource) is (true, false))
            return behaviour;
        Destroy(behaviour.gameObject);
        return null;
    }

    /// <returns>Whether the object was placed on the grid, and whether placing it destroyed or transformed it</returns>
    public (bool success, bool destroyed) TryAddObjectToGridAndLevel(GridObjectBehaviour behaviour, GridTransform targetPos, bool isUserSource = false)
    {
        // Preconditions: the object must be off every grid and intact, otherwise this throws.
        if (behaviour.GridObject.Grid != null)
            throw new Exception("Object already on Grid.");
        if (behaviour.GridObject.WasDestroyedOrTransformed)
            throw new Exception("Attempting to add a destroyed object to grid");
        
        bool placed = Level.Grid.PlaceOnImmediate(behaviour.GridObject, targetPos);
        var modified = behaviour.GridObject.WasDestroyedOrTransformed;
        if (!placed)
        {
            // A failed placement must leave the object untouched; a failure that still modified it
            // is treated as an error.
            if (!modified)
                return (false, false);
            throw new Exception("Failure to place an object should not destroy it");
        }

        if (modified)
            return (true, true);
            
        AddObjectToLevel(behaviour, isUserSource);
            
        return (true, false);
    }

    public void AddObjectToLevel(GridObjectBehaviour behaviour, bool isUserSource)
    {
        // The object must already sit on this level's grid, which is why the add methods place it
        // before registering.
        if (behaviour.GridObject.Grid != Level.Grid)
            throw new Exception("Object needs to be added to grid first");
        _objectBehaviours.Add(behaviour.GridObject, behaviour);
        behaviour.Level = Level;
        // Characters and items get separate scene parents.
        behaviour.transform.parent = behaviour is CharacterBehaviour ? CharacterParent : ItemParent;
        behaviour.OnAddedToLevel(isUserSource);
    }

    public void RemoveObjectFromLevel(GridObjectBehaviour behaviour, bool isUserSource)
    {
        // Remove returns false for an unregistered object, so a second call does nothing.
        var removed = _objectBehaviours.Remove(behaviour.GridObject);
        
        if (removed) {
            // The level is captured before it is cleared so OnRemovedFromLevel receives the level
            // the behaviour left.
            var onLevel = this.Level;
            behaviour.Level = null;
            behaviour.transform.parent = null;
            behaviour.OnRemovedFromLevel(onLevel, isUserSource);
        }
    }
    
    public void RemoveObjectFromGridAndLevel(GridObjectBehaviour behaviour, bool shouldDestroy = false, bool isUserSource = false)
    {
        // Destroying ends the object; otherwise it only leaves the grid.
        if (shouldDestroy)
        {
            behaviour.GridObject.DestroyImmediate();
        }
        else
            Level.Grid.RemoveFromGridImmediate(behaviour.GridObject);
        RemoveObjectFromLevel(behaviour, isUserSource);
    }

    public void RemoveObjectFromGridAndLevel(GridObject obj, bool shouldDestroy = false, bool isUserSource = false)
    {
        if (shouldDestroy)
        {
            obj.DestroyImmediate();
        }
        else
            Level.Grid.RemoveFromGridImmediate(obj);
        // The lookup still works after grid removal because the map is keyed by the object, not by
        // grid membership.
        var behaviour = GetObjectBehaviour(obj);
        if (behaviour != null)
            RemoveObjectFromLevel(behaviour, isUserSource);
    }

    public bool TryRemoveObjectFromGridAndLevel(Guid guid, bool shouldDestroy = false, bool isUserSource = false)
    {
        // The id is resolved through Grid.GetObjectById, so an object no longer on the grid makes
        // this return false.
        var behaviour = GetObjectBehaviour(guid);
        if (behaviour == null)
        {
            return false;
        }
        
        if (shouldDestroy)
        {
            behaviour.GridObject.DestroyImmediate();
        }
        else
            Level.Grid.RemoveFromGridImmediate(behaviour.GridObject);
        RemoveObjectFromLevel(behaviour, isUserSource);
        return true;
    }

    /// <param name="newFloorHeight">Number relative to floor</param>
    public void TrySetFloorHeight(Vec2Int positionXZ, int? newFloorHeight)
    {
        // The intents produced by the change are collected into a pooled list and dropped when it
        // is disposed.
        using var pooledEvents = PooledList<BrivoRo.Animo.Intents.Intent>.Acquire(out var events);
        Grid.TrySetFloorHeightAt(positionXZ, newFloorHeight, events);
    }
    
}
