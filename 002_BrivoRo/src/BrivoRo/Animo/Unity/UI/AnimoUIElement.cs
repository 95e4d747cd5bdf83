/*
 * Base for UI elements tied to the AnimoUI controller. The controller is found in parents on Reset
 * and Awake. Pointer enter, pointer exit and disabling update both the element's own hover flag
 * and the controller's hover list. Visibility defaults to the GameObject's active state, and
 * nesting depth is computed lazily. AnimoButtonElement connects a Button's click to an abstract
 * handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoUIElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public AnimoUI AnimoUI;

        public UIArrow Arrow;

        [ReadOnly] [SerializeField] public bool IsHovered;
        public Transform TooltipAnchor;
        public bool ForceTooltipLeft;
        public bool ForceTooltipDown;
        /// <summary>
        /// Set in the constructor from the runtime type name.
        /// </summary>
        protected readonly string DefaultTooltip;

        public virtual bool IsShowing
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        /// <summary>
        /// Cached on first read and never recomputed, even if the element is later reparented.
        /// </summary>
        public int ApproxDepth => _approxDepth ??= CalculateDepth();
        private int? _approxDepth = null;

        public virtual string ToolTip => null;

        protected LevelEditor LevelEditor => AnimoUI.LevelEditor;
        protected LevelManager LevelManager => AnimoUI.LevelEditor.LevelManager;

        protected AnimoUIElement() => DefaultTooltip = "**" + GetType().Name;

        protected virtual void Reset()
        {
            if (!AnimoUI) AnimoUI = GetComponentInParent<AnimoUI>();
        }

        protected virtual void Awake()
        {
            if (!AnimoUI) AnimoUI = GetComponentInParent<AnimoUI>();
        }

        public virtual void SetHighlight(bool isHighlighted)
        {
            if (Arrow == null)
            {
                Debug.LogError($"Can't highlight without arrow.");
            }
            else Arrow.IsShowing = isHighlighted;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            IsHovered = true;
            if (AnimoUI) AnimoUI.OnElementHover(this);
        }

        /// <summary>
        /// Disabling counts as an exit, so the controller's hover list does not keep inactive
        /// elements.
        /// </summary>
        protected virtual void OnDisable()
        {
            IsHovered = false;
            if (AnimoUI) AnimoUI.OnElementExit(this);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            IsHovered = false;
            if (AnimoUI) AnimoUI.OnElementExit(this);
        }

        // ReSharper disable Unity.PerformanceAnalysis
        private int CalculateDepth()
        {
            // Counts AnimoUIElement ancestors, including inactive ones: an element under a panel
            // element under a root element gets depth 2.
            var parent = transform.parent;
            if (parent == null) return 0;

            var parentElement = parent.GetComponentInParent<AnimoUIElement>(true);
            if (parentElement == null) return 0;

            return parentElement.ApproxDepth + 1;
        }
    }

    [RequireComponent(typeof(Button))]
    public abstract class AnimoButtonElement : AnimoUIElement
    {
        public Button Button;

        protected abstract void OnButtonClick();

        protected override void Reset()
        {
            base.Reset();
            if (!Button) Button = GetComponentInParent<Button>();
        }

        protected override void Awake()
        {
            base.Awake();
            if (!Button) Button = GetComponentInParent<Button>();
            // The listener is added in Awake; the Button is found in this object or its parents
            // when not assigned.
            if (Button) Button.onClick.AddListener(OnButtonClick);
        }
    }
}
