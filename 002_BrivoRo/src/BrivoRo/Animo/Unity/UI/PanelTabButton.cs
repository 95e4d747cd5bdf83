/*
 * Tab button that plays its click trigger and raises OnClick with itself. It does not select
 * itself, so an owner such as TabMapping must set IsSelected, which is passed to the animator each
 * frame along with the hover state.
 */
using System;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class PanelTabButton : AnimoButtonElement
    {
        [Header("Animator")]
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsSelected;

        [AnimatorParameter]
        public int Anim_IsHovered;
        
        [AnimatorParameter]
        public int Anim_Click;

        [AnimatorParameter]
        public int Anim_IsAttention;

        public event Action<PanelTabButton> OnClick;
        public bool IsSelected { get; set; }

        protected override void OnButtonClick()
        {
            Animator.TrySetTrigger(Anim_Click);
            OnClick?.Invoke(this);
        }
        
        private void Update()
        {
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
            Animator.TrySetBool(Anim_IsSelected, IsSelected);
        }
    }
}
