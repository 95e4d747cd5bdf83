/*
 * Base for buttons that each edit one part of a RewardElement's reward through the selector
 * pop-up. Each frame, Update derives a display State from the edit mode and the subclass's flags,
 * then drives the Animator. Hovering an option previews a changed copy of the reward on the
 * element. Closing with a choice clears the preview and reports the copy as an edit; closing
 * without one only clears the preview. Subclasses supply the options, the sprite, the flags and
 * how an option changes a reward.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Rewards;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public abstract class RewardButton : AnimoButtonElement, ISelectorSource
    {
        /// <summary>
        /// Looked up in the parent hierarchy during Awake.
        /// </summary>
        [Header("Auto-Set")] public RewardElement Element;

        [Header("References")] public Image SelectionImage;
        public RectTransform PopupPoint;

        [Header("State")] public RewardEditMode RewardMode;
        public RewardButtonState State;

        [Header("Animator")] public Animator Animator;
        [AnimatorParameter] public int Anim_IsHovered;
        [AnimatorParameter] public int Anim_IsWarning;
        [AnimatorParameter] public int Anim_State;

        public abstract bool IsNeedy { get; }
        public abstract bool IsWarning { get; }
        public abstract bool IsAbsent { get; }
        public abstract bool IsVanish { get; }
        protected abstract Sprite GetCurrentSprite();

        public abstract int GetSelectorCount();
        public abstract (string, Sprite) GetSelectorInfo(int optionIndex);

        /// <summary>
        /// Values are sent to the Animator as integers, so renumbering them changes which animator
        /// state is shown.
        /// </summary>
        public enum RewardButtonState
        {
            None = 0,
            Needy = 1,
            Locked = 2,
            Absent = 3,
            Edit = 4,
            WillVanish = 5,
        }

        /// <summary>
        /// True while the shared selector pop-up is showing this button's options.
        /// </summary>
        public bool IsSelectorOpen => AnimoUI.SelectorPopUp.Source == this;

        protected override void Awake()
        {
            Element = GetComponentInParent<RewardElement>();

            base.Awake();
        }

        protected virtual void Update()
        {
            var sprite = GetCurrentSprite();
            SelectionImage.sprite = sprite;
            // A null sprite hides the image.
            SelectionImage.gameObject.SetActive(sprite);

            // The element names one needy button. In edit mode that button shows Needy ahead of
            // Absent, then WillVanish, then plain Edit. A mode other than None, Locked or Edit
            // throws.
            var isElementNeedy = Element.GetNeedyButton() == this;

            // State
            State = RewardMode switch
            {
                RewardEditMode.None => RewardButtonState.None,
                RewardEditMode.Locked => RewardButtonState.Locked,
                RewardEditMode.Edit when isElementNeedy => RewardButtonState.Needy,
                RewardEditMode.Edit when IsAbsent => RewardButtonState.Absent,
                RewardEditMode.Edit when IsVanish => RewardButtonState.WillVanish,
                RewardEditMode.Edit => RewardButtonState.Edit,
                _ => throw new ArgumentOutOfRangeException(),
            };

            // The needy button also warns when its element is not being edited or the button is
            // not in edit mode. Subclasses can add their own warning through IsWarning.
            var isWarning = isElementNeedy && (!Element.IsBeingEdited || RewardMode != RewardEditMode.Edit);

            // Animator
            Animator.TrySetInteger(Anim_State, (int) State);
            Animator.TrySetBool(Anim_IsWarning, isWarning || IsWarning);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
        }

        protected static RewardUISettings RewardUISettings => PrefabLibrary.Instance.RewardUIOptions;

        protected override void OnButtonClick()
        {
            // Only needy and editable buttons open the selector; clicks in other states are
            // ignored.
            switch (State)
            {
                case RewardButtonState.Needy:
                case RewardButtonState.Edit:
                    AnimoUI.SelectorPopUp.Show(this);
                    break;
            }
        }

        public RectTransform GetSelectorAnchor() => PopupPoint;

        public virtual void GetDividerPositions(List<int> outPositions)
        {
        }

        public void OnSelectorHover(int? optionIndex)
        {
            if (optionIndex == null)
            {
                Element.UpdatePreview(null);
            }
            else
            {
                var reward = UpdateCopyOfReward(optionIndex.Value);
                Element.UpdatePreview(reward);
            }
        }

        public void OnSelectorClose(int? optionIndex)
        {
            if (optionIndex != null)
            {
                var reward = UpdateCopyOfReward(optionIndex.Value);
                // The preview is cleared before the edit is reported.
                Element.UpdatePreview(null);
                Element.ReportRewardEdit(reward);
            }
            else
            {
                Element.UpdatePreview(null);
            }
        }

        /// <summary>
        /// The option is applied to a copy, so the element's current reward changes only when the
        /// edit is reported.
        /// </summary>
        private RewardFunction UpdateCopyOfReward(int optionIndex)
        {
            // Category, Reward, RewardAmount and Target are copied into a new RewardFunction
            // before the subclass changes it.
            var current = Element.CurrentReward;
            return UpdateReward(new RewardFunction { Category = current.Category, Reward = current.Reward, RewardAmount = current.RewardAmount, Target = current.Target }, optionIndex);
        }

        protected abstract RewardFunction UpdateReward(RewardFunction currentReward, int optionIndex);
    }
}
