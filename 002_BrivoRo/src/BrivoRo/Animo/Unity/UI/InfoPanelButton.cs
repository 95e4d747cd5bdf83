/*
 * Toggles the info panel when clicked. Every frame it raises the animator's attention flag while
 * any of the info panel's pages reports HasAttention.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class InfoPanelButton : AnimoButtonElement
    {
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_HasAttention;

        protected override void OnButtonClick()
        {
            AnimoUI.TogglePanel(Panels.Info);
        }

        public override string ToolTip => "Info Panel";

        private void Update()
        {
            var pages = AnimoUI.InfoPanel.InfoPages;
            var hasAttention = pages.Exists(it => it.HasAttention);

            Animator.TrySetBool(Anim_HasAttention, hasAttention);
        }
    }
}
