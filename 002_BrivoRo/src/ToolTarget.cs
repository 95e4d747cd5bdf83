/*
 * Describes what a tool points at: a grid cell, a world position and, for object targets, the
 * behaviour. GetTarget returns null unless the raycast hit the level. For object raycasts it
 * builds the target from the supplied interaction target. For tile raycasts it uses the cell
 * chosen by GetRaycastCell, with that cell's floor ground position as the world position.
 */
using BrivoRo.Animo.Numerics;
using UnityEngine;

public struct ToolTarget {
    
    public Vec2Int                          Cell;
    public Vector3                          WorldPosition;
    public GridObjectBehaviour ObjectBehaviour;

    public static ToolTarget? GetTarget(RaycastTypes type, Level level, ref GridRaycaster.Result raycast, GridObjectBehaviour interactionTarget = null)
    {
        if (!raycast.HitLevel)
            return null;

        switch (type)
        {
            case RaycastTypes.Object:
            {
                // An object raycast without an interaction target falls through to null.
                if (interactionTarget != null)
                    return new ToolTarget
                    {
                        Cell = interactionTarget.GridObject.Cell,
                        WorldPosition = interactionTarget.transform.position,
                        ObjectBehaviour = interactionTarget
                    };
                break;
            }
            case RaycastTypes.Tile:
            {
                var cell = GetRaycastCell(ref raycast);
                return cell == null 
                    ? null 
                    : new ToolTarget {
                            Cell            = cell.Value, 
                            ObjectBehaviour = null,
                            WorldPosition   = level.View.CellToWorldGroundPosition(cell.Value, GroundCoordinateTypes.Floor)
                        };
            }
        }
        
        return null;
    }

    public static Vec2Int? GetRaycastCell(ref GridRaycaster.Result raycast)
    {
        // Priority order: a floor hit nearer than a block hit wins; otherwise a block hit gives
        // its XZ cell; then a floor hit alone; then the hit grid object's cell. Example: a floor
        // hit at distance 3 and a block hit at distance 5 selects the floor cell.
        return raycast switch
        {
            {DidHitBlock: true, DidHitFloor: true} when
                raycast.HitFloorDistance < raycast.HitBlockDistance => raycast.HitFloorCell!.Value,
            {DidHitBlock: true} => raycast.HitBlock!.Value.XZ,
            {DidHitBlock: false, DidHitFloor: true} => raycast.HitFloorCell!.Value,
            {DidHitObject: true} => raycast.HitGridObject?.Cell,
            _ => null,
        };
    }
}
