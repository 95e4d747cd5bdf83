/*
 * Handles the training cloud's reset button. A click on a training-cloud level triggers the
 * cloud's reset. Each frame, Update feeds the Animator whether the cloud is playing, whether its
 * end condition is met, and its step progress toward the step limit.
 */
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class ResetButton : AnimoButtonElement
    {
        public Animator Animator;
        [AnimatorParameter] public int Anim_IsEnabled;
        [AnimatorParameter] public int Anim_OnClick;
        [AnimatorParameter] public int Anim_Progress;
        [AnimatorParameter] public int Anim_IsResetting;
        [AnimatorParameter] public int Anim_IsHovered;

        protected override void OnButtonClick()
        {
            if (!LevelManager.Level) return;
            if (LevelManager.Level.LevelType != LevelTypes.TrainingCloud) return;

            LevelManager.TrainingCloud.CurrentCloud.TriggerReset();
            Animator.TrySetTrigger(Anim_OnClick);
        }

        public override string ToolTip => "Reset Training";

        private void Update()
        {
            var cloud = LevelManager.TrainingCloud.CurrentCloud;
            if (cloud == null) return;

            Animator.TrySetBool(Anim_IsEnabled, cloud && cloud.Level.IsPlaying);

            Animator.TrySetBool(Anim_IsResetting, cloud && cloud.HasEndConditionBeenMet);
            var maxSteps = cloud.LevelData.EndConditions.StepLimit.GetValueOrDefault();
            // Progress is steps taken over the limit: 50 of 200 gives 0.25. With no step limit the
            // value is 0, which avoids dividing by zero.
            var progress = maxSteps == 0 ? 0f : (float) cloud.Level.StepCount / maxSteps;
            Animator.TrySetFloat(Anim_Progress, progress);

            Animator.TrySetBool(Anim_IsHovered, IsHovered);
        }
    }
}
