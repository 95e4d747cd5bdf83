/*
 * Lets the level editor pick up a grid object, move it between valid cells and put it down again.
 * On drag start it pauses a playing level, remembers the object's cell and facing, and removes it
 * from the grid and level. During the drag, valid cells and rotations update the stored target,
 * and LateUpdate eases a follow transform toward that cell in world space. On completion the
 * object is added back at the target, or at its own transform when that fails. Playback then
 * resumes if the level was playing.
 */
using System;

using UnityEngine;

using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Unity.GridEditor
{
    [Serializable]
    public class GridObjectDragger : MonoBehaviour
    {
        public float PositionLerpStep = 0.1f;
        public float RotationLerpStep = 0.2f;
        public float PickupHeight = 0.4f;
        [SerializeField] private Transform DragTarget = null;
        [SerializeField] private Transform DragAnchor = null;
        public LevelEditor LevelEditor;

        public bool IsDragging { get; private set; }
        public GridObjectBehaviour DraggedObjectBehaviour { get; private set; }
        private Vec2Int _dragPosition;
        private Directions _dragDirection;
        /// <summary>
        /// Records whether the level was playing at pickup, so drag completion or a failed pickup
        /// resumes only a level that this class paused.
        /// </summary>
        private bool _wasPlaying;

        public void OnDragStarted(GridObject target)
        {
            if (IsDragging) 
                throw new NotSupportedException("Can't start drag while already dragging.");

            var level = LevelEditor.Level;
            _wasPlaying = level.IsPlaying;

            if (_wasPlaying)
                level.Pause();

            IsDragging = true;
            var targetBehaviour = level.Controller.GetObjectBehaviour(target);
            DraggedObjectBehaviour = targetBehaviour;

            // The starting cell and direction are the drop target until an update or rotation
            // changes them, so a drop with no moves returns the object to where it was.
            _dragPosition = target.Cell;
            _dragDirection = target.Direction;
            // The follow transform starts exactly at the object's anchor, so the eased motion in
            // LateUpdate begins without a jump.
            DragTarget.position = DraggedObjectBehaviour.DragAnchor.position;
            DragTarget.rotation = DraggedObjectBehaviour.DragAnchor.rotation;

            try
            {
                targetBehaviour.OnPickedUp(DragAnchor);
                // If pickup or removal throws, the drag flags are cleared and playback restored,
                // so another drag can start.
                level.Controller.RemoveObjectFromGridAndLevel(targetBehaviour, false, true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                IsDragging = false;
                DraggedObjectBehaviour = null;

                if (_wasPlaying) level.Play();
            }
        }

        public bool IsInvolvedInDrag(GridObject gridObject)
        {
            if (DraggedObjectBehaviour == null) return false;

            if (DraggedObjectBehaviour.GridObject == gridObject) return true;

            // The pooled list is returned to the pool when the using scope ends, after Contains
            // has been evaluated.
            using var _ = Tools.PooledList<GridObject>.Acquire(out var subObjectsRecursive);

            DraggedObjectBehaviour.GridObject.GetSubObjectsRecursive(subObjectsRecursive);

            return subObjectsRecursive.Contains(gridObject);
        }

        public void OnDragUpdated(Vec3Int position)
        {
            if (!IsDragging) throw new NotSupportedException("Can't update drag when not in dragging state");

            // A cell is accepted only if the grid reports the dragged object fits there. Otherwise
            // the last valid cell is kept, so the drop target is always a placeable position.
            if (LevelEditor.Level.Grid.CanPlace(DraggedObjectBehaviour.GridObject, position.XZ))
            {
                _dragPosition = position.XZ;
            }
        }

        public bool OnDragCompleted()
        {
            if (!IsDragging) throw new NotSupportedException("Can't end drag when not in dragging state");

            var level = this.LevelEditor.Level;

            bool success = false;
            if (level == null) return false;
            try
            {
                // The target cell is turned into a surface position on the level grid and combined
                // with the dragged direction.
                var finalPosition = new GridTransform(_dragPosition.ToSurface(LevelEditor.Level.Grid), _dragDirection);
                success = level.Controller.TryAddObjectToGridAndLevel(DraggedObjectBehaviour, finalPosition, true).Item1;

                if (!success)
                {
                    // The fallback uses the transform still held by the GridObject, which the
                    // first failed add attempt is assumed not to have changed.
                    var secondAttempt = level.Controller.TryAddObjectToGridAndLevel(DraggedObjectBehaviour, DraggedObjectBehaviour.GridObject.Transform, true).Item1;

                    if (!secondAttempt)
                        Debug.LogError("Could not revert drag. This is bad. :(");
                }


                // OnDroppedOff runs whether or not either add succeeded, unless an exception was
                // thrown before it.
                DraggedObjectBehaviour.OnDroppedOff();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // The drag state is cleared after the try block, so an exception in it still ends the
            // drag.
            IsDragging = false;
            DraggedObjectBehaviour = null;

            if (_wasPlaying) level.Play();
            return success;
        }

        public void RotateTarget(bool clockwise = true)
        {
            if (!IsDragging)
                return;

            // The facing turns a quarter relative to its current value: Right for clockwise, Left
            // for counter-clockwise.
            _dragDirection = DirectionsExtensions.GetAbsoluteDirection(_dragDirection, clockwise ? Directions.Right : Directions.Left);
        }

        public void LateUpdate()
        {
            if (DraggedObjectBehaviour == null) return;

            // Each frame DragAnchor is offset by the vector from the object's anchor to its root,
            // and counter-rotated the same way. The object's anchor then sits on DragTarget while
            // the object hangs from it.
            DragAnchor.localPosition = DraggedObjectBehaviour.transform.position - DraggedObjectBehaviour.DragAnchor.position;
            DragAnchor.localRotation = Quaternion.Inverse(DraggedObjectBehaviour.DragAnchor.rotation) * DraggedObjectBehaviour.transform.rotation;

            //Calculate desired positions and rotations
            var targetPosition = LevelEditor.Level.View.CellToWorldGroundPosition(_dragPosition, GroundCoordinateTypes.Floor);

            // Objects with their own pickup presentation are not lifted by PickupHeight.
            if (!DraggedObjectBehaviour.HasCustomPickup)
                targetPosition += Vector3.up * PickupHeight;

            var targetRotation = Quaternion.LookRotation(LevelEditor.Level.View.GridToWorldDirection((Vec2Int)_dragDirection), Vector3.up);

            //Interpolate positions and rotations
            DragTarget.position = Vector3.Lerp(DragTarget.position, targetPosition, PositionLerpStep);
            DragTarget.rotation = Quaternion.Lerp(DragTarget.rotation, targetRotation, RotationLerpStep);
        }
    }
}
