/*
 * Each frame, finds the hovered element with a tooltip and the greatest approximate depth, writes
 * its text, sizes the background to the text plus padding and places the tooltip next to the
 * element. It flips left or down when forced or when it would run past the screen, and shows it
 * only after HoverTime. StartTime resets whenever the chosen element changes.
 */
using UnityEngine;
using TMPro;

namespace BrivoRo.Animo.Unity.UI
{
    public class Tooltip : MonoBehaviour
    {
        public RectTransform Anchor;
        public TextMeshProUGUI Text;
        public RectTransform Background;
        public Vector2 Padding = new Vector2(10f, 10f);
        public float StartTime = 0f;
        public float HoverTime = 0f;
        public AnimoUIElement LastElement;

        private CanvasGroup _canvasGroup;

        protected void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        private void Update()
        {
            // The tooltip with the highest approx depth is shown.

            AnimoUIElement currentElement = null;
            // Starting at -1 lets depth 0 qualify. The strict comparison keeps the first element
            // on equal depths.
            int maxDepth = -1;

            foreach (var element in AnimoUI.Instance.HoveredElements)
            {
                if (element.ToolTip != null && element.ApproxDepth > maxDepth)
                {
                    maxDepth = element.ApproxDepth;
                    currentElement = element;
                }
            }

            if (LastElement != currentElement)
            {
                StartTime = Time.time;
            }

            LastElement = currentElement;

            if (currentElement == null)
            {
                _canvasGroup.alpha = 0f;
                return;
            }

            Text.text = currentElement.ToolTip;
            // Refreshes the text layout so that the bounds measured below match the new text.
            Text.CalculateLayoutInputHorizontal();

            float w = Text.bounds.size.x + Padding.x * 2;
            float h = Text.bounds.size.y + Padding.y * 2;

            RectTransform elementRectTransform = (RectTransform) currentElement.transform;
            Rect rect = elementRectTransform.rect;

            Transform anchor = currentElement.TooltipAnchor;
            // With no custom anchor, the element's top-right corner in world space is used.
            Vector3 anchorPosition = anchor ? anchor.position : elementRectTransform.TransformPoint(new Vector3(rect.xMax,  rect.yMax, 0f));
            bool anchorLeftSide = currentElement.ForceTooltipLeft;
            bool anchorBottomSide = currentElement.ForceTooltipDown;

            Vector3 tooltipSize = elementRectTransform.TransformVector(w, h, 0f);
            // Only a custom anchor also shifts by the element's size when flipped. Otherwise the
            // tooltip moves only by its own size.
            Vector3 anchorSize = anchor ? elementRectTransform.TransformVector(rect.width, rect.height, 0f) : Vector3.zero;

            // Example: anchor x 1800, width 200, screen 1920 gives 2000 > 1920, so x becomes 1600.
            if (anchorLeftSide || anchorPosition.x + tooltipSize.x > Screen.width) anchorPosition.x -= tooltipSize.x + anchorSize.x;
            if (anchorBottomSide || anchorPosition.y + tooltipSize.y > Screen.height) anchorPosition.y -= tooltipSize.y + anchorSize.y;

            Anchor.transform.position = anchorPosition;
            Background.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w);
            Background.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);

            // Even with HoverTime 0, it stays hidden on the frame the element changes, since the
            // difference is then 0.
            _canvasGroup.alpha = Time.time - StartTime > HoverTime ? 1 : 0;
        }
    }
}
