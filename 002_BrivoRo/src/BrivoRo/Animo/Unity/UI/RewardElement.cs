/*
 * Shows one reward rule and relays edits to it. Each frame it colors its gradients with the color
 * pair at RewardIndex, writes the rule's name and scale icons from PreviewReward, passes Mode to
 * the four option buttons, and sets the animator parameters. PreviewReward falls back to
 * CurrentReward when no preview is set, so a hovered option can be shown without changing the
 * committed rule. Committed edits come in through ReportRewardEdit and go out through
 * OnRewardEdited, and add and remove clicks go out as OnRewardAdded and OnRewardRemoved.
 * SetCheckpointInfo rewrites the occurrence and total texts only when their truncated values
 * change.
 */
using System;
using JoshH.UI;
using TMPro;
using BrivoRo.Animo.Rewards;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
	public class RewardElement : AnimoUIElement
    {
        [Header("References")]
		public UIGradient RewardBackground;
		public UIGradient AddRewardBackground;
		public AddRewardButton AddButton;
		public RemoveRewardButton RemoveButton;
		public GameObject PositiveRewardScaleIcon;
		public GameObject NegativeRewardScaleIcon;
		public TextMeshProUGUI RewardLabelText;
		public TextMeshProUGUI RewardOccurrencesText;
		public TextMeshProUGUI RewardTotalText;
		public RewardAmountButton AmountButton;
		public RewardSourceButton SourceButton;
		public RewardInteractionButton InteractionButton;
		public RewardTargetButton TargetButton;
		
		[Header("Animator")]
		public Animator Animator;
		/// <summary>
		/// These parameter ids are written every frame in Update through TrySet calls.
		/// </summary>
		[AnimatorParameter] public int Anim_RewardEditMode;
		[AnimatorParameter] public int Anim_HasReward;
		[AnimatorParameter] public int Anim_IsShowingRewardResult;
		[AnimatorParameter] public int Anim_IsValid;

		[Header("State")]
		public bool IsBeingEdited = false;
		public int RewardIndex;
		public RewardEditMode Mode;
		public bool HasReward = false;
		public bool IsShowingRewardResult = false;

		private float _rewardOccurrences;
		private float _rewardTotal;

		/// <summary>
		/// Null means no preview is active, and PreviewReward then returns CurrentReward.
		/// </summary>
		private RewardFunction _previewReward = null;
		
		public event Action<RewardElement> OnRewardAdded;
		public event Action<RewardElement, RewardFunction> OnRewardEdited;
		public event Action<RewardElement> OnRewardRemoved;

		public RewardFunction CurrentReward { get; set; } = new RewardFunction();

		public RewardFunction PreviewReward => _previewReward ?? CurrentReward;
		
		protected override void Awake()
		{
			base.Awake();
			
			// force is true because both fields still hold 0, so the change checks would otherwise
			// skip writing the texts when the element starts.
			SetCheckpointInfo(_rewardOccurrences, _rewardTotal, force: true);

			if (AddButton != null)
				AddButton.OnClick += OnAddRewardClicked;
			if (RemoveButton != null)
				RemoveButton.OnClick += OnDeleteRewardClicked;
		}

		private void Update()
		{
			if (RewardBackground != null)
			{
				// RewardIndex must be a valid index into RewardColorPairs, because it is read
				// every frame.
				RewardBackground.LinearColor1 = PrefabLibrary.Instance.RewardUIOptions.RewardColorPairs[RewardIndex].MainColor;
				RewardBackground.LinearColor2 = PrefabLibrary.Instance.RewardUIOptions.RewardColorPairs[RewardIndex].SecondaryColor;
			}
			if (AddRewardBackground != null)
			{
				AddRewardBackground.LinearColor1 = PrefabLibrary.Instance.RewardUIOptions.RewardColorPairs[RewardIndex].MainColor;
				AddRewardBackground.LinearColor2 = PrefabLibrary.Instance.RewardUIOptions.RewardColorPairs[RewardIndex].SecondaryColor;
			}

			if (RewardLabelText != null)
				RewardLabelText.text = RewardNames.RewardName(PreviewReward);
			if (PositiveRewardScaleIcon != null)
				PositiveRewardScaleIcon.SetActive(PreviewReward.Scale > 0);
			if (NegativeRewardScaleIcon != null)
				NegativeRewardScaleIcon.SetActive(PreviewReward.Scale < 0);

			// Unlike the fields above, the four buttons and Animator are used without null checks,
			// so they must be assigned.
			AmountButton.RewardMode = Mode;
			SourceButton.RewardMode = Mode;
			InteractionButton.RewardMode = Mode;
			TargetButton.RewardMode = Mode;
			
			Animator.TrySetInteger(Anim_RewardEditMode, (int)Mode);
			Animator.TrySetBool(Anim_IsShowingRewardResult, IsShowingRewardResult);
			// While the rule is being edited it counts as valid even if incomplete, so the invalid
			// look appears only outside editing.
			Animator.TrySetBool(Anim_IsValid, IsBeingEdited || CurrentReward.IsValid);
			Animator.TrySetBool(Anim_HasReward, HasReward);
		}

		public void SetCheckpointInfo(float rewardOccurrences, float rewardTotal, bool force = false)
		{
			// Truncates toward zero to one decimal: 3.27 becomes 32.7, then 32, then 3.2, and
			// -1.25 becomes -1.2. Because the truncated values are compared, changes smaller than
			// 0.1 leave the text as it is.
			rewardOccurrences = (float)Math.Truncate(rewardOccurrences * 10) / 10;
			rewardTotal = (float)Math.Truncate(rewardTotal * 10) / 10;
			
			if (force || rewardOccurrences != _rewardOccurrences)
			{
				_rewardOccurrences = rewardOccurrences;
				// The 'x' in the custom format is copied literally, so 3.2 shows as "x3.2".
				RewardOccurrencesText.text = rewardOccurrences.ToString("x0.0");
			}

			if (force || rewardTotal != _rewardTotal)
			{
				_rewardTotal = rewardTotal;
				RewardTotalText.text = rewardTotal.ToString("0.0");
			}
		}

		/// <summary>
		/// Passing null ends the preview.
		/// </summary>
		public void UpdatePreview(RewardFunction rewardToSet)
		{
			_previewReward = rewardToSet;
		}
		
		public void ReportRewardEdit(RewardFunction reward)
		{
			// Reference comparison: the buttons return an edited copy, so every chosen option is
			// reported, and the agent that holds the rule is saved.
			if (reward == CurrentReward)
				return;
			
			// CurrentReward is assigned before the event fires, so handlers already see the new
			// rule.
			CurrentReward = reward;
			OnRewardEdited?.Invoke(this, reward);
		}
		
		/// <summary>
		/// Buttons with an open selector come first, checked in the fixed order Amount, Source,
		/// Interaction, Target. After that the first needy button in the same order is returned, or
		/// null if there is none.
		/// </summary>
		public RewardButton GetNeedyButton()
		{
			if (AmountButton.IsSelectorOpen)
				return AmountButton;
			if (SourceButton.IsSelectorOpen)
				return SourceButton;
			if (InteractionButton.IsSelectorOpen)
				return InteractionButton;
			if (TargetButton.IsSelectorOpen)
				return TargetButton;
			
			if (AmountButton.IsNeedy)
				return AmountButton;
			if (SourceButton.IsNeedy)
				return SourceButton;
			if (InteractionButton.IsNeedy)
				return InteractionButton;
			if (TargetButton.IsNeedy)
				return TargetButton;
			
			return null;
		}
		
		private void OnAddRewardClicked(AddRewardButton addRewardButton)
        {
            OnRewardAdded?.Invoke(this);
        }

        private void OnDeleteRewardClicked(RemoveRewardButton removeRewardButton)
        {
            OnRewardRemoved?.Invoke(this);
        }
    }
}
