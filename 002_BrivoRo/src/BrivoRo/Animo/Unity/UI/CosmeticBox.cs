/*
 * One cell of a cosmetic carousel. Update drives the hovered, selected and locked animator flags
 * and shows the cosmetic's icon, hiding the image when there is no sprite. A null
 * CharacterCosmetic means locked and gives the tooltip "Locked". Clicks are passed on through
 * OnClick with the box itself, and selection is set by the owner.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI {
    public class CosmeticBox : AnimoButtonElement {
        #region Child Reference

        [Header("Child Refs")]

        public Image ItemIcon;

        #endregion

        #region Public Data

        #region Animation

        [Header("Animation")]
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsHovered;

        [AnimatorParameter]
        public int Anim_IsSelected;

        [AnimatorParameter]
        public int Anim_IsLocked;

        /// <summary>
        /// Set from outside; CosmeticSlotCarousel rewrites it every frame.
        /// </summary>
        public bool IsSelected { get; set; }

        #endregion

        #endregion
        #region Public Properties

        public global::CharacterCosmetic CharacterCosmetic { get; set; }

        #endregion

        #region Events

        public event Action<CosmeticBox> OnClick;

        #endregion
  

        #region Implementation of IAnimoUIElement

        public override string ToolTip => CharacterCosmetic? CharacterCosmetic.Label : "Locked";

        #endregion

        #region Engine Hooks

        void Update() {
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
            Animator.TrySetBool(Anim_IsSelected, IsSelected);
            Animator.TrySetBool(Anim_IsLocked, CharacterCosmetic == null);

            var sprite = CharacterCosmetic ? CharacterCosmetic.Icon : null;
            // The image object is hidden when there is no sprite, so locked cells draw no icon.
            ItemIcon.gameObject.SetActive(sprite != null);
            ItemIcon.sprite = sprite;
        }

        #endregion
        #region Private Methods

        protected override void OnButtonClick() {
            // Raises only the event and changes no state itself.
            OnClick?.Invoke(this);
            
        }

        #endregion
    }
}
