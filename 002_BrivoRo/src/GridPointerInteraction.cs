/*
 * Routes Input System events for the level editor either to the editor's grid interactions or to
 * the camera. Initialize must run first: it creates and enables the controls, subscribes the
 * handlers, and builds one DragDetector per mouse button. At the start of each button's drag, the
 * grid claims it if LevelEditor.OnInteraction accepts the DragStart gesture; otherwise the view
 * claims it, with left rotating through DragRotator and right panning through CameraTarget. The
 * stored claim decides where move and release go until it is cleared. Update must run every frame
 * for inertia and keyboard zoom, and Dispose releases the controls and both detectors.
 */
using System;
using BrivoRo.Animo.Unity;
using BrivoRo.Animo.Unity.GridEditor;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;

[Serializable]
public class GridPointerInteraction
{
    public enum Gestures { Click, PointerMove, DragStart, DragMove, DragRelease }

    public enum MouseButtons { None, Primary, Secondary, Tertiary }

    private enum DragTarget { None, Grid, View }

    public GridRaycaster Raycaster = new GridRaycaster();

    /// <summary>
    /// Owner of each button's current drag, or None outside a drag. It is only cleared back to None
    /// by a drag completion or a hold cancel.
    /// </summary>
    private DragTarget _leftDragTarget = DragTarget.None;
    private DragTarget _rightDragTarget = DragTarget.None;

    public bool IsDraggingView => ViewRotator.IsBeingDragged;

    /// <summary>
    /// Checked only by OnScroll. The other handlers rely on the raycast's DidHitUI flag or on
    /// AnimoUI.IsEditingText instead.
    /// </summary>
    public bool IsBlockedByUI;

    public LevelEditor LevelEditor;

    // Settings
    public float KeyboardRotateSpeed = 1;
    public float KeyboardZoomSpeed = 1;
    public float KeyboardPanSpeed = 1;
    public float ScrollSpeed = 2;

    // On mac, just because of how the apple trackpad works,
    // we should scroll at 2x the amount we would on windows
    public float MacScrollMultiplier = 2;

    // Controls logic
    private DragDetector _leftDragDetector;
    private DragDetector _rightDragDetector;
    private Controls _controls;

    [SerializeField]
    private DragRotator ViewRotator;

    [SerializeField]
    private CameraTarget CameraTarget;

    public void Initialize(LevelEditor levelEditor)
    {
        LevelEditor = levelEditor;

        _controls = new Controls();
        _controls.Enable();

        _controls.LevelEditor.LeftClick.performed += OnLeftClick;
        _controls.LevelEditor.RightClick.performed += OnRightClick;
        _controls.LevelEditor.LMBHold.performed += OnLeftHoldPerformed;
        _controls.LevelEditor.LMBHold.canceled += OnLeftHoldCanceled;
        _controls.LevelEditor.PointerPosition.performed += OnMove;
        _controls.LevelEditor.Scroll.performed += OnScroll;
        // Canceled is routed too, so the rotator also gets the value reported when scrolling ends.
        _controls.LevelEditor.Scroll.canceled += OnScroll;

        _leftDragDetector = new DragDetector(_controls.LevelEditor.LeftDragButton, _controls.LevelEditor.PointerPosition);
        _leftDragDetector.DragStarted += OnLeftDragStarted;
        _leftDragDetector.DragMoved += OnLeftDragMoved;
        _leftDragDetector.DragCompleted += OnLeftDragCompleted;

        _rightDragDetector = new DragDetector(_controls.LevelEditor.RightDragButton, _controls.LevelEditor.PointerPosition);
        _rightDragDetector.DragStarted += OnRightDragStarted;
        _rightDragDetector.DragMoved += OnRightDragMoved;
        _rightDragDetector.DragCompleted += OnRightDragCompleted;

        _controls.LevelEditor.WASD.performed += OnWasdUpdate;
        // Also handling canceled means releasing the keys updates the pan direction instead of
        // leaving the last one active. QE below works the same way for rotation.
        _controls.LevelEditor.WASD.canceled += OnWasdUpdate;

        _controls.LevelEditor.QE.performed += OnQeUpdate;
        _controls.LevelEditor.QE.canceled += OnQeUpdate;

        _controls.LevelEditor.Delete.performed += OnDelete;
        _controls.LevelEditor.RotateCCW.performed += OnRotateCCW;
        _controls.LevelEditor.RotateCW.performed += OnRotateCW;

        ViewRotator.LevelEditor = levelEditor;
    }

    public void OnScroll(InputAction.CallbackContext context)
    {
        if (IsBlockedByUI) return;
        // Example: a scroll of (0, 1) with ScrollSpeed 2 becomes (0, 2) on Windows, and (0, 4) on
        // macOS with the default multiplier of 2.
        float macScrollModifier = Application.platform switch
        {
            RuntimePlatform.OSXEditor => MacScrollMultiplier,
            RuntimePlatform.OSXPlayer => MacScrollMultiplier,
            _ => 1,
        };
        ViewRotator.OnScroll((context.ReadValue<Vector2>() * ScrollSpeed) * macScrollModifier);
    }

    private void OnQeUpdate(InputAction.CallbackContext context)
    {
        if (AnimoUI.IsEditingText) return;
        ViewRotator.NonDragRotate(_controls.LevelEditor.QE.ReadValue<float>() * KeyboardRotateSpeed);
    }

    private void OnDelete(InputAction.CallbackContext context)
    {
        if (AnimoUI.IsEditingText) return;
        LevelEditor.PerformAction(LevelEditorActions.DeleteSelection);
    }

    private void OnRotateCW(InputAction.CallbackContext context)
    {
        if (AnimoUI.IsEditingText) return;
        LevelEditor.PerformAction(LevelEditorActions.RotateSelectionClockwise);
    }
    private void OnRotateCCW(InputAction.CallbackContext context)
    {
        if (AnimoUI.IsEditingText) return;
        LevelEditor.PerformAction(LevelEditorActions.RotateSelectionCounterClockwise);
    }

    private void OnWasdUpdate(InputAction.CallbackContext context)
    {
        if (AnimoUI.IsEditingText) return;
        ViewRotator.ResetAngularVelocity();
        CameraTarget.SetMoveDirection(_controls.LevelEditor.WASD.ReadValue<Vector2>() * KeyboardPanSpeed);
    }

    public void Update()
    {
        // Inertia keeps running while a text field has focus; only the keyboard zoom below is
        // suppressed. That zoom axis is polled every frame rather than event-driven, so holding
        // the key zooms continuously.
        ViewRotator.TryUpdateInertia();
        if (AnimoUI.IsEditingText) return;
        float zoomInput = _controls.LevelEditor.ZX.ReadValue<float>();
        ViewRotator.OnScroll(new Vector2(0, zoomInput * KeyboardZoomSpeed));
    }

    public void Dispose()
    {
        _controls.Disable();
        _controls.Dispose();
        _leftDragDetector.Dispose();
        _rightDragDetector.Dispose();
    }

    #region Raycast

    private void OnLeftClick(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Performed) return;
        // A click that ends a drag already started on the same button is not treated as a click.
        if (_leftDragDetector.HasStarted) return;

        ref var result = ref Raycaster.GetMouseRaycast();
        // When no UI was hit, a hovered bubble gets the click first. The editor only receives it
        // if Click returns false, for example a DiscoverBubble with no tracked object.
        if (!result.DidHitUI && Raycaster.HoveredBubble && Raycaster.HoveredBubble.Click()) return;
        LevelEditor.OnInteraction(Gestures.Click, ref result, MouseButtons.Primary);
    }

    private void OnRightClick(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Performed) return;
        if (_rightDragDetector.HasStarted) return;

        ref var result = ref Raycaster.GetMouseRaycast();
        if (!result.DidHitUI && Raycaster.HoveredBubble && Raycaster.HoveredBubble.Click()) return;
        LevelEditor.OnInteraction(Gestures.Click, ref result, MouseButtons.Secondary);
    }

    private void OnMove(InputAction.CallbackContext context)
    {
        if (context.phase != InputActionPhase.Performed) return;
        ref var result = ref Raycaster.GetMouseRaycast();

        // Blocked by UI
        if (result.DidHitUI && _leftDragTarget == DragTarget.None && _rightDragTarget == DragTarget.None)
        {
            return;
        }
        // Reached during any claimed drag even over UI, so a drag keeps receiving pointer moves
        // while it crosses a panel.
        LevelEditor.OnInteraction(Gestures.PointerMove, ref result, MouseButtons.None);
    }

    /// <summary>
    /// Hold-based path for starting a left drag, matching OnLeftDragStarted. Whichever fires first
    /// claims the left target, and the other stops at the None check; both are refused while a
    /// right drag is underway.
    /// </summary>
    private void OnLeftHoldPerformed(InputAction.CallbackContext context)
    {
        if (_rightDragDetector.HasStarted) return;
        if (_leftDragTarget is not DragTarget.None) return;
        ref var result = ref Raycaster.GetMouseRaycast();
        if (result.DidHitUI) return;

        if (LevelEditor.OnInteraction(Gestures.DragStart, ref result, MouseButtons.Primary))
        {
            _leftDragTarget = DragTarget.Grid;
            return;
        }

        // The grid declined the drag, so rotate the view from the pointer's position, using the
        // current pointer when the triggering control is not a Pointer.
        Pointer pointer = context.control as Pointer ?? Pointer.current;
        if (ViewRotator.OnDragStarted(pointer.position.ReadValue()))
            _leftDragTarget = DragTarget.View;
    }

    /// <summary>
    /// Ends whatever the left hold claimed; with no claim it only clears the target.
    /// </summary>
    private void OnLeftHoldCanceled(InputAction.CallbackContext context)
    {
        switch (_leftDragTarget)
        {
            case DragTarget.Grid:
                {
                    ref var result = ref Raycaster.GetMouseRaycast();
                    LevelEditor.OnInteraction(Gestures.DragRelease, ref result, MouseButtons.Primary);
                }
                break;
            case DragTarget.View:
                ViewRotator.OnDragCompleted();
                break;
        }
        _leftDragTarget = DragTarget.None;
    }

    /// <summary>
    /// We have to rely on the DragDetector for these events, because input on mobile devices is sampled
    /// at a lower rate, and if we check the LMBHold or RMBHold inputs, we may miss a whole drag and
    /// simply see the press start and stop.
    /// </summary>
    private void OnLeftDragStarted(Vector2 position)
    {
        // Left and right drags are mutually exclusive: a drag already started on the other button
        // keeps control.
        if (_rightDragDetector.HasStarted) return;
        if (_leftDragTarget is not DragTarget.None) return;
        ref var result = ref Raycaster.GetMouseRaycast();
        if (result.DidHitUI) return;

        if (LevelEditor.OnInteraction(Gestures.DragStart, ref result, MouseButtons.Primary))
        {
            _leftDragTarget = DragTarget.Grid;
            return;
        }
        if (ViewRotator.OnDragStarted(position))
            _leftDragTarget = DragTarget.View;
    }

    private void OnLeftDragMoved(Vector2 position)
    {
        switch (_leftDragTarget)
        {
            case DragTarget.Grid:
                {
                    ref var result = ref Raycaster.GetMouseRaycast();
                    LevelEditor.OnInteraction(Gestures.DragMove, ref result, MouseButtons.Primary);
                }
                break;
            case DragTarget.View:
                ViewRotator.OnDragMoved(position);
                break;
        }
    }

    /// <summary>
    /// Same release handling as OnLeftHoldCanceled. Whichever of the two runs second finds None and
    /// does nothing.
    /// </summary>
    private void OnLeftDragCompleted(Vector2 _)
    {
        switch (_leftDragTarget)
        {
            case DragTarget.Grid:
                {
                    ref var result = ref Raycaster.GetMouseRaycast();
                    LevelEditor.OnInteraction(Gestures.DragRelease, ref result, MouseButtons.Primary);
                }
                break;
            case DragTarget.View:
                ViewRotator.OnDragCompleted();
                break;
        }
        _leftDragTarget = DragTarget.None;
    }


    private void OnRightDragStarted(Vector2 position)
    {
        if (_leftDragDetector.HasStarted) return;
        if (_rightDragTarget is not DragTarget.None) return;
        // Right drags clear rotation inertia before the UI check, so even a press that lands on UI
        // and claims nothing stops the spin.
        ViewRotator.ResetAngularVelocity();
        ref var result = ref Raycaster.GetMouseRaycast();
        if (result.DidHitUI) return;

        if (LevelEditor.OnInteraction(Gestures.DragStart, ref result, MouseButtons.Secondary))
        {
            _rightDragTarget = DragTarget.Grid;
            return;
        }
        // A right drag the grid declines pans the camera instead of rotating the view.
        if (CameraTarget.OnDragStarted(position))
            _rightDragTarget = DragTarget.View;
    }

    private void OnRightDragMoved(Vector2 position)
    {
        switch (_rightDragTarget)
        {
            case DragTarget.Grid:
                {
                    ref var result = ref Raycaster.GetMouseRaycast();
                    LevelEditor.OnInteraction(Gestures.DragMove, ref result, MouseButtons.Secondary);
                }
                break;
            case DragTarget.View:
                CameraTarget.OnDragMoved(position);
                break;
        }
    }

    private void OnRightDragCompleted(Vector2 _)
    {
        switch (_rightDragTarget)
        {
            case DragTarget.Grid:
                {
                    ref var result = ref Raycaster.GetMouseRaycast();
                    LevelEditor.OnInteraction(Gestures.DragRelease, ref result, MouseButtons.Secondary);
                }
                break;
            case DragTarget.View:
                CameraTarget.OnDragCompleted();
                break;
        }
        _rightDragTarget = DragTarget.None;
    }

    #endregion
}
