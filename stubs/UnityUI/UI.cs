// Stand-in for Unity UI (UnityEngine.UI), not the real thing: nothing is laid out or drawn; values and events are kept.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Mesh under construction; the stand-in builds no meshes, so it holds no vertices.</summary>
    public class VertexHelper
    {
        public void Clear()
        {
        }
    }

    public abstract class Graphic : MonoBehaviour
    {
        public bool raycastTarget = true;
        private Material _material;
        /// <summary>As in the engine, a graphic without a material of its own renders with a default one.</summary>
        public virtual Material material { get => _material ??= new Material(); set => _material = value; }
        public virtual Material materialForRendering => material;
        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Fills the mesh to draw; nothing calls it, as nothing is drawn.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        public float minValue;
        public float maxValue = 1;
        public SliderEvent onValueChanged = new();
        [SerializeField] private float m_Value;

        /// <summary>Clamped to [minValue, maxValue]; a change is sent to onValueChanged.</summary>
        public float value
        {
            get => m_Value;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new();
        [SerializeField] private bool m_IsOn = true;

        /// <summary>A change is sent to onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (value == m_IsOn) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>Sets the value without sending it to onValueChanged.</summary>
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public int constraintCount = 2;
    }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing is laid out in the stand-in.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
