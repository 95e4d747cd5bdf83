/*
 * Turns raw press and pointer-position input actions into drag events. A press arms the detector.
 * The first movement after the press sets the reference point, and a drag starts once the pointer
 * is at least 0.1 inch from it. Further moves raise DragMoved. Release raises DragCompleted if a
 * drag started, or DragCancelled otherwise. The constructor subscribes to the actions and Dispose
 * removes exactly those subscriptions through a stored closure.
 */
using System;

using UnityEngine;
using UnityEngine.InputSystem;

namespace BrivoRo.Animo.Unity
{
    public class DragDetector : IDisposable
    {
        #region Properties
        public bool HasStarted { get; private set; }
        public Vector2 InitialPosition { get; private set; }
        #endregion

        #region Events
        public event Action<Vector2> DragStarted;
        public event Action<Vector2> DragMoved;
        public event Action<Vector2> DragCompleted;
        public event Action DragCancelled;
        #endregion

        #region Vars
        private bool isDown = false;
        /// <summary>
        /// Null until the first move after a press. The reference point is that move's position,
        /// not where the press happened.
        /// </summary>
        private Vector2? pressPosition;
        private Vector2 lastPosition;
        #endregion

        #region Fields
        /// <summary>
        /// Captures the two actions from the constructor, so Dispose can unsubscribe without
        /// storing them as fields.
        /// </summary>
        private readonly Action onDispose;
        private const float slopInches = 0.1f;
        #endregion

        /// <summary>
        /// Creates a DragDetector
        /// </summary>
        /// <param name="hold">The action for the pressing of the mouse/touch</param>
        /// <param name="move">The action for the position of the mouse/touch</param>
        public DragDetector(InputAction hold, InputAction move)
        {
            hold.performed += OnPressed;
            hold.canceled += OnReleased;
            move.performed += OnMoved;

            onDispose = () =>
            {
                hold.performed -= OnPressed;
                hold.canceled -= OnReleased;
                move.performed -= OnMoved;
            };
        }

        /// <summary>
        /// Unsubscribes all subscribed delegates
        /// </summary>
        public void Dispose() => onDispose();

        private void OnPressed(InputAction.CallbackContext context)
        {
            isDown = true;
        }

        private void OnMoved(InputAction.CallbackContext context)
        {
            // Position updates while not pressed are ignored, so hover movement never starts a
            // drag.
            if (!isDown) return;

            lastPosition = context.ReadValue<Vector2>();

            if (!HasStarted)
            {
                if (pressPosition == null) pressPosition = lastPosition;

                var distance = (lastPosition - pressPosition.Value).magnitude;

                // The pixel distance is converted to inches, so the dead zone has the same
                // physical size at any screen density.
                if (InputUtility.PixelsToInches(distance) >= slopInches)
                    StartDrag(lastPosition);
            }
            else
            {
                DragMoved?.Invoke(lastPosition);
            }
        }
        private void OnReleased(InputAction.CallbackContext context)
        {
            isDown = false;
            pressPosition = null;

            if (HasStarted)
            {
                DragCompleted?.Invoke(lastPosition);
                HasStarted = false;
            }
            else
            {
                // A press and release that never crossed the dead zone, including one with no
                // movement at all, counts as a cancelled drag.
                DragCancelled?.Invoke();
            }
        }

        private void StartDrag(Vector2 position)
        {
            // InitialPosition is the reference point from the first move. DragStarted receives the
            // position that crossed the threshold.
            InitialPosition = pressPosition.Value;
            pressPosition = null;
            HasStarted = true;
            DragStarted?.Invoke(position);
        }
    }
}
