// Stand-in for Unity's Input System actions, not the real thing: a bound control's change (or the host) sets an action's value, which fires its events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    public class InputAction
    {
        private object _value;
        private InputControl _activeControl;

        private readonly List<(ButtonControl Key, Vector2 Direction)> _keys = new();
        private readonly List<(InputControl Control, Action Changed)> _bindings = new();
        private bool _isAxis;

        /// <summary>The actions whose hold is running, each with the time its button was pressed and the hold time.</summary>
        private static readonly Dictionary<InputAction, (float PressTime, float Duration)> _holds = new();

        public InputAction(string name = null) => this.name = name;

        /// <summary>
        /// Binds a key (what the generated class does from the actions asset): a button action reads 1 while a bound
        /// key is down; keys bound with directions make a 2D vector composite that reads the sum of the held keys'.
        /// </summary>
        public InputAction AddBinding(ButtonControl key, Vector2 direction = default)
        {
            _keys.Add((key, direction));
            return Bind(key, () =>
            {
                var held = _keys.Where(k => k.Key.isPressed).ToArray();
                var sum = held.Aggregate(Vector2.zero, (total, k) => total + k.Direction);
                if (_isAxis)
                    SetValue(sum.x, key);
                else if (_keys.All(k => k.Direction == Vector2.zero))
                    SetValue(held.Length > 0 ? 1f : 0f, key);
                else
                    SetValue(sum, key);
            });
        }

        /// <summary>Binds two keys as a 1D axis composite: it reads -1 while the first is held, +1 while the second is, 0 with both.</summary>
        public InputAction AddBinding(ButtonControl negative, ButtonControl positive)
        {
            _isAxis = true;
            return AddBinding(negative, new Vector2(-1, 0)).AddBinding(positive, new Vector2(1, 0));
        }

        /// <summary>Binds a value control: the action performs with the control's value on each change, and cancels at its default.</summary>
        public InputAction AddBinding(Vector2Control control) => Bind(control, () => SetValue(control.ReadValue(), control));

        /// <summary>Binds a button with a press interaction that acts on release only: the action starts at the press and performs at the release.</summary>
        public InputAction AddReleaseBinding(ButtonControl button) => Bind(button, () =>
        {
            _activeControl = button;
            if (button.isPressed)
                Start();
            else if (phase == InputActionPhase.Started)
            {
                Fire(InputActionPhase.Performed, performed);
                (_value, phase) = (null, InputActionPhase.Waiting);
            }
        });

        /// <summary>
        /// Binds a button with a hold interaction: the action starts at the press, performs once the button has been held
        /// for <paramref name="duration"/> seconds of unscaled frame time (the Input System's default hold time), and cancels at the release.
        /// </summary>
        public InputAction AddHoldBinding(ButtonControl button, float duration = 0.4f) => Bind(button, () =>
        {
            _activeControl = button;
            if (button.isPressed)
            {
                if (Start())
                    _holds[this] = (Time.unscaledTime, duration);
            }
            else
                Cancel();
        });

        /// <summary>Performs each hold that has lasted its hold time; the host runs it at the start of each frame, as the input update comes before the scripts'.</summary>
        internal static void UpdateHolds()
        {
            foreach (var (action, hold) in _holds.ToArray())
            {
                if (Time.unscaledTime - hold.PressTime < hold.Duration) continue;
                _holds.Remove(action);
                action.Fire(InputActionPhase.Performed, action.performed);
            }
        }

        private bool Start()
        {
            if (phase != InputActionPhase.Waiting) return false;
            _value = 1f;
            Fire(InputActionPhase.Started, started);
            return true;
        }

        private void Cancel()
        {
            _holds.Remove(this);
            _value = null;
            if (phase is InputActionPhase.Started or InputActionPhase.Performed)
                Fire(InputActionPhase.Canceled, canceled);
            phase = InputActionPhase.Waiting;
        }

        /// <summary>The action hears its controls while enabled only, so a disabled one holds on to no device.</summary>
        private InputAction Bind(InputControl control, Action changed)
        {
            _bindings.Add((control, changed));
            if (enabled) control.Changed += changed;
            return this;
        }

        public string name { get; }
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            foreach (var (control, changed) in _bindings)
                control.Changed += changed;
        }

        public void Disable()
        {
            if (!enabled) return;
            Cancel();
            enabled = false;
            phase = InputActionPhase.Disabled;
            foreach (var (control, changed) in _bindings)
                control.Changed -= changed;
        }

        public TValue ReadValue<TValue>() where TValue : struct => _value is TValue v ? v : default;

        /// <summary>
        /// The host's side of the bound controls. While enabled: a value other than its default starts the action
        /// (on the first one) and performs it; back to the default cancels it. A button is 1 pressed, 0 released.
        /// </summary>
        public void SetValue<TValue>(TValue value, InputControl control = null) where TValue : struct
        {
            if (!enabled) return;
            _activeControl = control;
            if (value.Equals(default(TValue)))
            {
                Cancel();
                return;
            }
            _value = value;
            if (phase == InputActionPhase.Waiting)
                Fire(InputActionPhase.Started, started);
            Fire(InputActionPhase.Performed, performed);
        }

        /// <summary>As the engine does, an exception thrown by a callback is logged and the others still run.</summary>
        private void Fire(InputActionPhase newPhase, Action<CallbackContext> handlers)
        {
            phase = newPhase;
            foreach (var handler in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    ((Action<CallbackContext>)handler)(new CallbackContext(this, newPhase));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public readonly struct CallbackContext
        {
            private readonly InputAction _action;

            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                _action = action;
                this.phase = phase;
            }

            public InputActionPhase phase { get; }
            public InputControl control => _action?._activeControl;

            public TValue ReadValue<TValue>() where TValue : struct => _action == null ? default : _action.ReadValue<TValue>();
        }
    }

    public struct InputBinding
    {
        /// <summary>Binding groups (control schemes) this binding belongs to, separated by ';'.</summary>
        public string groups;

        public static InputBinding MaskByGroup(string group) => new() { groups = group };
    }

    public struct InputControlScheme
    {
        public InputControlScheme(string name, string bindingGroup = null)
        {
            this.name = name;
            this.bindingGroup = bindingGroup ?? name;
        }

        public string name { get; }
        public string bindingGroup { get; }
    }
}
