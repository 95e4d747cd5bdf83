/*
 * Base for UI panels whose open state lives in a serialized flag rather than the GameObject's
 * active state, and is copied each frame into an animator bool.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public abstract class AnimoPanelElement : AnimoUIElement
    {
        [Header("Panel Animation")]
        public Animator Animator;

        [AnimatorParameter()] public int Anim_IsPanelOpen;

        [Header("Animator Feedback")]
        public bool IsShowingPanel;

        [SerializeField] private bool PanelShowing;
        /// <summary>
        /// Overriding the base property means hiding never deactivates the GameObject, so Update
        /// keeps running and can animate the close.
        /// </summary>
        public override bool IsShowing { get => PanelShowing; set => PanelShowing = value; }

        protected virtual void Update() => Animator.TrySetBool(Anim_IsPanelOpen, IsShowing);
    }
}
