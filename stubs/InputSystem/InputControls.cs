// Stand-in for Unity's Input System devices and controls, not the real thing: the host sets what they read, from the start of the next frame.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        /// <summary>Raised after each change of the value, for the actions bound to this control.</summary>
        internal event System.Action Changed;

        /// <summary>The host's changes since the last frame, in the order made.</summary>
        private static readonly List<System.Action> _held = new();

        private protected void RaiseChanged() => Changed?.Invoke();

        private protected static void Hold(System.Action change) => _held.Add(change);

        /// <summary>
        /// Applies the held changes in order: the host runs it at the start of each frame, as the engine's input update
        /// delivers the device events of the time between frames before the scripts' Update.
        /// </summary>
        internal static void ApplyHeldChanges()
        {
            var changes = _held.ToArray();
            _held.Clear();
            foreach (var change in changes)
                change();
        }
    }

    public class InputControl<TValue> : InputControl where TValue : struct
    {
        private TValue _value;

        public TValue ReadValue() => _value;

        /// <summary>Sets the value the control reads (the host's side of the device), held until the start of the next frame.</summary>
        public void SetValue(TValue value) => Hold(() => Apply(value));

        private protected virtual void Apply(TValue value)
        {
            _value = value;
            RaiseChanged();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control : InputControl<Vector2>
    {
    }

    /// <summary>A button: pressed while its value is at least 0.5.</summary>
    public class ButtonControl : InputControl<float>
    {
        private int _pressedFrame = -1;
        private int _releasedFrame = -1;

        public bool isPressed => ReadValue() >= 0.5f;
        public bool wasPressedThisFrame => _pressedFrame == Time.ProcessFrameCount;
        public bool wasReleasedThisFrame => _releasedFrame == Time.ProcessFrameCount;

        private protected override void Apply(float value)
        {
            var (was, now) = (isPressed, value >= 0.5f);
            if (!was && now) _pressedFrame = Time.ProcessFrameCount;
            if (was && !now) _releasedFrame = Time.ProcessFrameCount;
            base.Apply(value);
        }

        public void Press() => SetValue(1);
        public void Release() => SetValue(0);
    }

    public class KeyControl : ButtonControl
    {
    }
}

namespace UnityEngine.InputSystem
{
    using Controls;

    public abstract class InputDevice : InputControl
    {
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new();

        public KeyControl shiftKey { get; } = new();
        public KeyControl aKey { get; } = new();
        public KeyControl cKey { get; } = new();
        public KeyControl eKey { get; } = new();
        public KeyControl qKey { get; } = new();
        public KeyControl xKey { get; } = new();
        public KeyControl zKey { get; } = new();
        public KeyControl wKey { get; } = new();
        public KeyControl sKey { get; } = new();
        public KeyControl dKey { get; } = new();
        public KeyControl spaceKey { get; } = new();
        public KeyControl deleteKey { get; } = new();
        public KeyControl digit1Key { get; } = new();
        public KeyControl digit2Key { get; } = new();
        public KeyControl digit3Key { get; } = new();
        public KeyControl digit4Key { get; } = new();
        public KeyControl digit5Key { get; } = new();
        public KeyControl digit6Key { get; } = new();
    }

    public class Pointer : InputDevice
    {
        /// <summary>The one pointer, the mouse.</summary>
        public static Pointer current => Mouse.current;

        public Vector2Control position { get; } = new();
        public ButtonControl press { get; } = new();
    }

    public class Mouse : Pointer
    {
        public new static Mouse current { get; } = new();

        public ButtonControl rightButton { get; } = new();
        public Vector2Control scroll { get; } = new();
    }
}
