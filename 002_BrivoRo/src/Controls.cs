/*
 * Sets up the game's input in code. The constructor creates both action sets, collects every
 * action into one array, and binds them to the mouse and keyboard present at that moment. Enable,
 * Disable and Dispose act only on that array, so an action left out of it never turns on.
 * PlayerCharacterActions lets one receiver at a time get every phase of Move, Grab and UseItem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions (what Unity generates from the input actions asset): the LevelEditor
/// map for pointer and keyboard editing, and the PlayerCharacter map for steering a character.
/// </summary>
public class Controls : IDisposable
{
    /// <summary>
    /// Fixed list of every action this class owns, and all enabling goes through it.
    /// </summary>
    private readonly InputAction[] _actions;

    public Controls()
    {
        LevelEditor = new LevelEditorActions();
        PlayerCharacter = new PlayerCharacterActions();
        // Any new action must be added here as well, or Enable and Disable will not reach it.
        _actions = new[]
        {
            LevelEditor.LeftClick, LevelEditor.RightClick, LevelEditor.LMBHold, LevelEditor.LeftDragButton,
            LevelEditor.RightDragButton, LevelEditor.PointerPosition, LevelEditor.Scroll, LevelEditor.WASD,
            LevelEditor.QE, LevelEditor.ZX, LevelEditor.Delete, LevelEditor.RotateCCW, LevelEditor.RotateCW,
            PlayerCharacter.Move, PlayerCharacter.Grab, PlayerCharacter.UseItem,
        };
        // Mouse.current and Keyboard.current are read only once, at construction.
        var (mouse, keyboard) = (Mouse.current, Keyboard.current);
        LevelEditor.LeftClick.AddReleaseBinding(mouse.press);
        LevelEditor.RightClick.AddReleaseBinding(mouse.rightButton);
        LevelEditor.LMBHold.AddHoldBinding(mouse.press);
        LevelEditor.LeftDragButton.AddBinding(mouse.press);
        LevelEditor.RightDragButton.AddBinding(mouse.rightButton);
        LevelEditor.PointerPosition.AddBinding(mouse.position);
        LevelEditor.Scroll.AddBinding(mouse.scroll);
        // The same four keys and vectors are bound again to PlayerCharacter.Move below, so both
        // maps read W, A, S and D alike.
        LevelEditor.WASD.AddBinding(keyboard.wKey, new Vector2(0, 1)).AddBinding(keyboard.sKey, new Vector2(0, -1))
            .AddBinding(keyboard.aKey, new Vector2(-1, 0)).AddBinding(keyboard.dKey, new Vector2(1, 0));
        // keyboard.eKey also drives PlayerCharacter.Grab, so pressing E while all actions are
        // enabled fires both.
        LevelEditor.QE.AddBinding(keyboard.qKey, keyboard.eKey);
        LevelEditor.ZX.AddBinding(keyboard.zKey, keyboard.xKey);
        LevelEditor.Delete.AddBinding(keyboard.deleteKey);
        // RotateCCW and RotateCW name no key: they stay unbound.
        PlayerCharacter.Move.AddBinding(keyboard.wKey, new Vector2(0, 1)).AddBinding(keyboard.sKey, new Vector2(0, -1))
            .AddBinding(keyboard.aKey, new Vector2(-1, 0)).AddBinding(keyboard.dKey, new Vector2(1, 0));
        PlayerCharacter.Grab.AddBinding(keyboard.eKey);
        PlayerCharacter.UseItem.AddBinding(keyboard.spaceKey);
    }

    public LevelEditorActions LevelEditor { get; }
    public PlayerCharacterActions PlayerCharacter { get; }

    public IReadOnlyList<InputControlScheme> controlSchemes { get; } = new[]
    {
        new InputControlScheme("Keyboard&Mouse"),
        new InputControlScheme("Gamepad"),
    };

    /// <summary>Limits the bindings in use to one control scheme's group; null uses all.</summary>
    public InputBinding? bindingMask { get; set; }

    public void Enable()
    {
        foreach (var action in _actions)
            action.Enable();
    }

    public void Disable()
    {
        foreach (var action in _actions)
            action.Disable();
    }

    /// <summary>
    /// Disposing only disables the actions, and Enable can turn them on again afterwards.
    /// </summary>
    public void Dispose() => Disable();

    public sealed class LevelEditorActions
    {
        public InputAction LeftClick { get; } = new("LeftClick");
        public InputAction RightClick { get; } = new("RightClick");
        public InputAction LMBHold { get; } = new("LMBHold");
        public InputAction LeftDragButton { get; } = new("LeftDragButton");
        public InputAction RightDragButton { get; } = new("RightDragButton");
        public InputAction PointerPosition { get; } = new("PointerPosition");
        public InputAction Scroll { get; } = new("Scroll");
        public InputAction WASD { get; } = new("WASD");
        public InputAction QE { get; } = new("QE");
        public InputAction ZX { get; } = new("ZX");
        public InputAction Delete { get; } = new("Delete");
        public InputAction RotateCCW { get; } = new("RotateCCW");
        public InputAction RotateCW { get; } = new("RotateCW");
    }

    public interface IPlayerCharacterActions
    {
        void OnMove(InputAction.CallbackContext context);
        void OnGrab(InputAction.CallbackContext context);
        void OnUseItem(InputAction.CallbackContext context);
    }

    public sealed class PlayerCharacterActions
    {
        private IPlayerCharacterActions _callbacks;

        public InputAction Move { get; } = new("Move");
        public InputAction Grab { get; } = new("Grab");
        public InputAction UseItem { get; } = new("UseItem");

        /// <summary>Routes every phase of each action to the matching handler of one receiver, replacing the previous one.</summary>
        public void SetCallbacks(IPlayerCharacterActions instance)
        {
            // The old receiver's handlers come off first. Method-group delegates for the same
            // instance and method compare equal, so -= removes exactly what was added, and calling
            // again with the same receiver never doubles its handlers.
            if (_callbacks != null)
            {
                Hook(Move, _callbacks.OnMove, false);
                Hook(Grab, _callbacks.OnGrab, false);
                Hook(UseItem, _callbacks.OnUseItem, false);
            }
            _callbacks = instance;
            // Passing null just leaves the actions without a receiver.
            if (instance == null) return;
            Hook(Move, instance.OnMove, true);
            Hook(Grab, instance.OnGrab, true);
            Hook(UseItem, instance.OnUseItem, true);
        }

        /// <summary>
        /// One helper for adding and removing keeps the three phases in step. Started, performed
        /// and canceled all reach the same handler, which can tell them apart through the context's
        /// phase.
        /// </summary>
        private static void Hook(InputAction action, Action<InputAction.CallbackContext> handler, bool add)
        {
            if (add)
            {
                action.started += handler;
                action.performed += handler;
                action.canceled += handler;
            }
            else
            {
                action.started -= handler;
                action.performed -= handler;
                action.canceled -= handler;
            }
        }
    }
}
