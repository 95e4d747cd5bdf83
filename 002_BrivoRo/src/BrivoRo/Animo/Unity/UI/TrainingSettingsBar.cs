/*
 * Training settings bar that shows and hides its controls through Animator flags. Every frame it
 * publishes its own visibility. While it is shown, it also publishes whether the level is playing
 * and which controls the saved story progress has unlocked.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
	public class TrainingSettingsBar : AnimoUIElement
	{
		public Animator Animator = null;
		public override bool IsShowing { get; set; }

		public StoryState SpeedupStoryState = null;
		public StoryState EndConditionStoryState = null;
		public StoryState WiggleStoryState = null;
		
		public RequiredItemConditionButton RequiredItemsConditionButton;
		public TimeEndConditionButton TimeConditionButton;
		public WiggleButton CharacterWiggleButton;
		public WiggleButton BlockWiggleButton;
		public WiggleButton ItemWiggleButton;
		public SpeedButton SpeedButton;

		public ResetButton ResetButton;
		public PlayPauseButton PlayPauseButton;

		[AnimatorParameter] public int Anim_IsVisible = 0;
		[AnimatorParameter] public int Anim_IsPlaying = 0;
		[AnimatorParameter] public int Anim_ShowReset = 0;
		[AnimatorParameter] public int Anim_ShowSpeedup = 0;
		[AnimatorParameter] public int Anim_ShowEndConditions = 0;
		[AnimatorParameter] public int Anim_ShowWiggle = 0;

		private void Update()
		{
			Animator.TrySetBool(Anim_IsVisible, IsShowing);
			// While hidden, the other flags keep whatever values they last had.
			if (!IsShowing) return;

			var isPlaying = LevelEditor.Level is {IsPlaying: true};
			
			var shouldShowReset = isPlaying;
			// A control unlocks once the saved story state's index reaches the index of its
			// required state; e.g. a required index of 3 shows at current index 3 or later.
			// Speed-up additionally needs a playing level, just like reset.
			var shouldShowSpeedup = isPlaying && SpeedupStoryState.Index() <= CommonSaveData.GetCurrentStoryState().Index();
			var shouldShowEndCondition = EndConditionStoryState.Index() <= CommonSaveData.GetCurrentStoryState().Index();
			var shouldShowWiggle = WiggleStoryState.Index() <= CommonSaveData.GetCurrentStoryState().Index();
			
			Animator.TrySetBool(Anim_IsPlaying, isPlaying);
			Animator.TrySetBool(Anim_ShowReset, shouldShowReset);
			Animator.TrySetBool(Anim_ShowSpeedup, shouldShowSpeedup);
			Animator.TrySetBool(Anim_ShowEndConditions, shouldShowEndCondition);
			Animator.TrySetBool(Anim_ShowWiggle, shouldShowWiggle);
		}
	}
}
