/*
 * One page button of the nature panel. A click sets the panel's CurrentPage to this button's page
 * and fires the click trigger, and each frame the button shows as selected while that page is
 * current. If no panel is assigned, Awake looks for one among the parents.
 */
using System;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class NaturePanelButton : AnimoButtonElement
    {
        [Header("References")]
        public NaturePanel NaturePanel;

        [Header("NaturePage")]
        public NaturePages Page;

        [Header("Animator")]
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsHovered;
        [AnimatorParameter]
        public int Anim_IsSelected;

        [AnimatorParameter]
        public int Anim_OnClick;


        /// <summary>
        /// No tooltip for None; a page value outside the listed ones throws.
        /// </summary>
        public override string ToolTip => Page switch
        {
            NaturePages.None => null,
            NaturePages.Vision => "Vision",
            NaturePages.Network => "Neural Network",
            NaturePages.Actions => "Actions",
            _ => throw new ArgumentOutOfRangeException()
        };

        protected override void Awake()
        {
            base.Awake();
            if (!NaturePanel) NaturePanel = GetComponentInParent<NaturePanel>();
        }

        protected override void OnButtonClick()
        {
            NaturePanel.CurrentPage = Page;
            Animator.TrySetTrigger(Anim_OnClick);
        }

        private void Update()
        {
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
            Animator.TrySetBool(Anim_IsSelected, NaturePanel.CurrentPage == Page);
        }
    }
}
