/*
 * Clickable slot showing one item variant. The owner sets the variant with SetItem and sets the
 * selection flag, and each frame the box resolves the variant's icon and drives its animator.
 * Clicks are forwarded through OnClick with the box itself, so one handler can serve many boxes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class ItemBox : AnimoButtonElement
    {
        [Header("Child Refs")]
        public Image ItemIcon;

        [Header("Animation")]
        public Animator Animator;

        [AnimatorParameter] public int Anim_IsHovered;
        [AnimatorParameter] public int Anim_IsActive;
        [AnimatorParameter] public int Anim_IsSelected;
        [AnimatorParameter] public int Anim_IsEmpty;

        public event Action<ItemBox> OnClick;

        public bool IsSelected { get; set; }

        public ItemVariantId? ItemVariantId { get; private set; }


        private void Update()
        {
            var variant = PrefabLibrary.Instance.GetItemVariant(ItemVariantId);

            // The icon object is hidden when the id is null or resolves to no variant.
            if (variant != null)
            {
                ItemIcon.sprite = variant?.Icon;
                ItemIcon.gameObject.SetActive(true);
            }
            else
            {
                ItemIcon.gameObject.SetActive(false);
            }


            Animator.TrySetBool(Anim_IsActive, true);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);

            Animator.TrySetBool(Anim_IsEmpty, !ItemVariantId.HasValue);
            Animator.TrySetBool(Anim_IsSelected, IsSelected);
        }

        protected override void OnButtonClick()
        {
            OnClick?.Invoke(this);
        }


        public void SetItem(ItemVariantId? itemVariantId) => ItemVariantId = itemVariantId;


        /// <summary>
        /// Null when no variant resolves, through the null-conditional access.
        /// </summary>
        public override string ToolTip => PrefabLibrary.Instance.GetItemVariant(ItemVariantId)?.Name;
    }
}
