/*
 * One option button inside a SelectorPopUp. A click passes the button to the pop-up, which turns
 * it into an option index. SetInfo sets the icon and the tooltip text for the option.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class SelectorPopupButton : AnimoButtonElement
    {
        public SelectorPopUp    PopUp;
        public Image            SelectionImage;
        public string           Tooltip;
        
        public override string ToolTip => Tooltip;
        
        protected override void OnButtonClick()
        {
            PopUp.OnElementClicked(this);
        }

        protected override void Awake()
        {
            // When not assigned, the pop-up is found among the parents before base Awake runs.
            if (PopUp == null)
                PopUp = GetComponentInParent<SelectorPopUp>();
            base.Awake();
        }

        protected override void Reset()
        {
            // Reset runs in the editor when the component is added or reset, so the reference is
            // filled in the inspector.
            if (PopUp == null)
                PopUp = GetComponentInParent<SelectorPopUp>();
            base.Reset();
        }

        public void SetInfo(string tooltip, Sprite sprite)
        {
            SelectionImage.sprite = sprite;
            Tooltip = tooltip;
        }
    }
}
