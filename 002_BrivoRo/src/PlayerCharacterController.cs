/*
 * Turns input callbacks into one buffered character action per simulation step. Initialize creates
 * the controls and hooks up the callbacks only if a control scheme matches BindingGroup, masking
 * bindings to that group. OnSetActive then enables or disables the controls, so it must come after
 * Initialize. Each callback overwrites the buffer, so the last input before a step wins.
 */
using System;
using System.Linq;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Numerics;
using UnityEngine;
using UnityEngine.InputSystem;

[Serializable]
public class PlayerCharacterController : MonoBehaviour, Controls.IPlayerCharacterActions
{
    [SerializeField] private string BindingGroup;

    private CharacterBehaviour _characterBehaviour;
    private Controls _controls;
    private CharacterObject.Actions _action;
    
    public CharacterObject Character => _characterBehaviour.Character;
    
    public void Initialize(CharacterBehaviour characterBehaviour)
    {
        _characterBehaviour = characterBehaviour;
        _controls = new Controls();
        if (_controls.controlSchemes.Any(scheme => scheme.bindingGroup == BindingGroup))
        {
            _controls.bindingMask = InputBinding.MaskByGroup(BindingGroup);
            _controls.PlayerCharacter.SetCallbacks(this);
        }
    }

    public void OnSetActive(bool active)
    {
        if(active) _controls.Enable();
        else _controls.Disable();
    }

    public CharacterObject.Actions BeforeStep()
    {
        var action = _action;
        // Resetting the buffer makes one press yield one action, with idle turns in between.
        _action = CharacterObject.Actions.IdleTurn;
        return action;
    }

    public void AfterStep()
    { }

    /// <summary>
    /// Only the Performed phase counts, and nothing is buffered without a character.
    /// </summary>
    public void OnGrab(InputAction.CallbackContext context)
    {
        if (Character == null)
            return;
        
        if (context.phase != InputActionPhase.Performed)
            return;

        _action = CharacterObject.Actions.Interact;
    }

    public void OnMove(InputAction.CallbackContext context)
    {
        if (Character == null)
            return;
        
        if (context.phase != InputActionPhase.Performed)
            return;

        var val = context.ReadValue<Vector2>();
            
        var relinput = new Vector3(val.x, 0, val.y);
        
        // Each axis is clamped and rounded, so values with magnitude under 0.5 give 0. For
        // example, (0.7, 0.8) becomes (1, 1).
        Vec2Int relative = new Vec2Int(
            Mathf.RoundToInt(Mathf.Clamp(relinput.x, -1, 1)),
            Mathf.RoundToInt(Mathf.Clamp(relinput.z, -1, 1))
        );

        switch (relative.X)
        {
            case -1: 
                _action = CharacterObject.Actions.TurnLeft;
                break;
            case 1: 
                _action = CharacterObject.Actions.TurnRight;
                break;
        }

        // This switch runs after the turn switch, so a diagonal such as (1, 1) ends up as
        // MoveForward rather than TurnRight.
        switch (relative.Z)
        {
            case -1: 
                _action = CharacterObject.Actions.MoveBackwards;
                break;
            case 1: 
                _action = CharacterObject.Actions.MoveForward;
                break;
        }
    }

    public void OnUseItem(InputAction.CallbackContext context)
    {
        if (Character == null)
            return;
        
        if (context.phase != InputActionPhase.Performed)
            return;

        _action = CharacterObject.Actions.UseItem;
    }
}
