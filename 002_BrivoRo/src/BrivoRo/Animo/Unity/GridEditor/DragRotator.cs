/*
 * Spins the level editor's camera root around the world up axis. It has three modes: direct
 * dragging, inertia after a drag, and a constant speed requested by other input. Drag moves turn a
 * horizontal screen fraction into an angle and estimate angular velocity from real elapsed time.
 * TryUpdateInertia, which is expected once per frame, eases toward any requested non-drag speed.
 * Otherwise it keeps spinning at the last drag velocity while drag and damping wind it down. Drag
 * start, non-drag rotation and scroll zoom are ignored while UIState disables camera movement.
 */
using System;

using UnityEngine;

namespace BrivoRo.Animo.Unity.GridEditor
{
    [Serializable]
    public class DragRotator
    {
        [Tooltip("Speed of rotating when dragging.")]
        [SerializeField] private float RotationRate = 180f;
        [Tooltip("Applies while angular velocity is not 0. Applied after rotation.")]
        [SerializeField] private float Drag = 500f;

        [Tooltip("Only applies angular velocity damping when speed is above this amount.")]
        [SerializeField] private float DampThreshold = 500;
        [Tooltip("Effects degree of damping to apply. Higher is less damping. Applied after drag.")]
        [SerializeField, Range(0f, 1f)] private float DampMultiplier = .5f;

        [Tooltip("Clamps angular speed below this amount.")]
        [SerializeField] private float MaxAngularSpeed = 1000;
        [Tooltip("Stop the rotation when angular speed falls below this amount.")]
        [SerializeField, Range(0f, 0.1f)] private float StopSpeed = .01f;

        [Range(0f, 1f)]
        public float NonDragSpeedLerpRate = .5f;

        private float angularVelocity = 0f;
        private Vector2? lastDragPosition;
        private float lastDragTime;
        public LevelEditor LevelEditor { get; set; }
        /// <summary>
        /// LevelEditor must be assigned before any rotation, because Target reads its
        /// CameraRotationRoot.
        /// </summary>
        public Transform Target => LevelEditor.CameraRotationRoot;
        private float TargetNonDragSpeed;
        private float CurrentNonDragSpeed;
        public bool IsBeingDragged => lastDragPosition.HasValue;

        public void ResetAngularVelocity()
        {
            angularVelocity = 0f;
        }

        /// <summary>
        /// The return value tells the caller whether the drag was accepted. When it is false,
        /// lastDragPosition stays null and later OnDragMoved calls do nothing.
        /// </summary>
        public bool OnDragStarted(Vector2 position)
        {
            if (!UIState.Instance.IsCameraMoveEnabled)
                return false;

            ResetAngularVelocity();
            lastDragPosition = position;
            lastDragTime = Time.realtimeSinceStartup;
            return true;
        }

        public void OnDragMoved(Vector2 position)
        {
            if (lastDragPosition == null) return;

            // Dividing by screen width makes the turn resolution-independent. A drag across the
            // full width turns by RotationRate degrees.
            var deltaDrag = (position.x - lastDragPosition.Value.x) / Screen.width;

            //Apply rotation
            var frameAngle = deltaDrag * -RotationRate;
            Target.Rotate(Vector3.up, frameAngle);

            //Keep track of angular velocity, so we can apply damping
            angularVelocity = frameAngle / Mathf.Max(Time.realtimeSinceStartup - lastDragTime, Time.deltaTime);
            angularVelocity = Mathf.Clamp(angularVelocity, -MaxAngularSpeed, MaxAngularSpeed);

            lastDragPosition = position;
            lastDragTime = Time.realtimeSinceStartup;
        }

        public void OnDragCompleted()
        {
            lastDragPosition = null;
        }

        public void NonDragRotate(float speed)
        {
            if (!UIState.Instance.IsCameraMoveEnabled)
                return;

            ResetAngularVelocity();
            // Clearing the drag position ends any drag in progress, so inertia and the drag branch
            // do not compete with the requested speed.
            lastDragPosition = null;
            TargetNonDragSpeed = speed;
        }

        public void TryUpdateInertia()
        {
            //Stop rotating
            if (TargetNonDragSpeed == 0f && lastDragPosition.HasValue) CurrentNonDragSpeed = 0f;
            else CurrentNonDragSpeed = Mathf.Lerp(CurrentNonDragSpeed, TargetNonDragSpeed, NonDragSpeedLerpRate);


            //Apply non-drag rotate
            if (CurrentNonDragSpeed != 0f)
            {
                // The requested speed is applied in degrees per call. While it is nonzero, inertia
                // is skipped entirely.
                Target.Rotate(Vector3.up, CurrentNonDragSpeed);
                return;
            }

            // Inertia runs only after the finger is lifted and while the speed is at least
            // StopSpeed.
            if (lastDragPosition.HasValue || Mathf.Abs(angularVelocity) < StopSpeed)
                return;

            var frameAngle = angularVelocity * Time.unscaledDeltaTime; //convert angular velocity to this frame's amount

            //Apply rotation
            Target.Rotate(Vector3.up, frameAngle);

            //Apply drag
            var drag = Mathf.Sign(angularVelocity) * Time.unscaledDeltaTime * Drag;
            // When the drag step would overshoot, the velocity snaps to 0 instead of flipping
            // direction.
            if (Mathf.Abs(angularVelocity) < Mathf.Abs(drag)) angularVelocity = 0f;
            else angularVelocity -= drag;

            //Apply damping
            if (Mathf.Abs(angularVelocity) > DampThreshold)
            {
                // At 60 fps the exponent is 1, so velocity is multiplied by DampMultiplier, 0.5
                // by default; at 120 fps it is 0.5, giving the same damping per second over two
                // frames; at 30 fps it is 2 and Lerp clamps it to 1.
                var lerpedDampMultiplier = Mathf.Pow(DampMultiplier, Mathf.Lerp(0, 1.0f, Time.unscaledDeltaTime * 60));
                angularVelocity *= lerpedDampMultiplier;
            }
        }

        /// <summary>
        /// Scroll input is added to the camera controller's zoom value without any scaling here.
        /// </summary>
        public void OnScroll(Vector2 scrollDelta)
        {
            if (!UIState.Instance.IsCameraMoveEnabled)
                return;

            LevelEditor.CameraController.DeltaZoom += scrollDelta;
        }
    }
}
