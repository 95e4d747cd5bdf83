// Stand-in for Unity's Input System devices and controls, not the real thing: the host sets what they read.
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        /// <summary>Raised after each change of the value, for the actions bound to this control.</summary>
        internal event System.Action Changed;

        private protected void RaiseChanged() => Changed?.Invoke();
    }

    public class InputControl<TValue> : InputControl where TValue : struct
    {
        private TValue _value;

        public TValue ReadValue() => _value;

        /// <summary>Sets the value the control reads (the host's side of the device).</summary>
        public virtual void SetValue(TValue value)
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

        public override void SetValue(float value)
        {
            var (was, now) = (isPressed, value >= 0.5f);
            // As with queued device events, a change counts for the frame after the one it happened in.
            if (!was && now) _pressedFrame = Time.ProcessFrameCount + 1;
            if (was && !now) _releasedFrame = Time.ProcessFrameCount + 1;
            base.SetValue(value);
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
