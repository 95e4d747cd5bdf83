/*
 * Drives the play/stop button for a level. Each frame, Update reads the training session on the
 * current cloud and decides whether the button shows play or stop and whether it is loading. It
 * pushes both flags to the Animator and recomputes a warning with CheckValidLevel. A click is
 * ignored while loading or when there is no level. Otherwise it calls Play or Stop, which choose
 * what to start or stop from LevelManager.Mode, and then fires the click trigger. The warning text
 * both blocks starting and replaces the tooltip.
 */
using System;
using System.Linq;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class PlayPauseButton : AnimoButtonElement
    {
        public Animator Animator;
        [AnimatorParameter] public int Anim_IsPlay;
        [AnimatorParameter] public int Anim_OnClick;
        [AnimatorParameter] public int Anim_IsLoading;
        [AnimatorParameter] public int Anim_IsHovered;
        [AnimatorParameter] public int Anim_HasWarning;

		/// <summary>
		/// Written by Update each frame and shown read-only in the inspector.
		/// </summary>
		[Header("State"), ReadOnly] public bool IsPlayButton;
        [ReadOnly] public bool IsLoading;
        /// <summary>
        /// Null means the level passed CheckValidLevel. Any text blocks Play and becomes the
        /// tooltip.
        /// </summary>
        [ReadOnly] public string WarningText;

        private string BasicTooltip => IsPlayButton ? "Begin Training" : "Stop Training";
        public override string ToolTip => string.IsNullOrEmpty(WarningText) ? BasicTooltip : WarningText;

        protected override void OnButtonClick()
        {
            if (IsLoading) return;
            if (LevelManager.Level == null) return;

            if (IsPlayButton)
            {
                // A non-null warning, such as "No Animo!", prevents starting, but Stop is never
                // blocked by it.
                if (WarningText != null) return;
                Play();
            }
            else Stop();

            // Reached after either Play or Stop, including when they only log an error and change
            // nothing.
            Animator.TrySetTrigger(Anim_OnClick);
        }

        private void Play()
        {
            if (LevelManager.Level == null) return;

            // Only two cases can start: an animation-preview level in overworld mode, or
            // training-cloud mode with a current cloud. Every other combination falls through to
            // the error log.
            switch (LevelManager.Mode)
            {
                case LevelManagerModes.Overworld:
                    if (LevelManager.Level.LevelType == LevelTypes.AnimationPreview)
                    {
                        LevelManager.Level.Play();
                        return;
                    }

                    break;

                case LevelManagerModes.TrainingCloud:
					if (LevelManager.TrainingCloud.CurrentCloud != null)
                    {
						LevelManager.TrainingCloud.CurrentCloud.Play();
                        return;
                    }

                    break;

                default: break;
            }

            Debug.LogError("You did not earn this play button >:(");
        }

        private void Stop()
        {
            if (LevelManager.Level == null) return;

            // Mirrors Play, except that a preview level is paused and a cloud is stopped.
            switch (LevelManager.Mode)
            {
                case LevelManagerModes.Overworld:
                    if (LevelManager.Level.LevelType == LevelTypes.AnimationPreview)
                    {
                        LevelManager.Level.Pause();
                        return;
                    }

                    break;

                case LevelManagerModes.TrainingCloud:
					if (LevelManager.TrainingCloud.CurrentCloud != null)
                    {
						LevelManager.TrainingCloud.CurrentCloud.Stop();
                        return;
                    }

                    break;

                default: break;
            }

            Debug.LogError("You did not earn this play button >:(");
        }

        private void Update()
        {
            var level = LevelManager.Level;
            if (!level) return;

            // Update
            if (level.LevelType != LevelTypes.TrainingCloud) return;
			var curIndex = LevelManager.TrainingCloud.CurrentIndex;
            if (!curIndex.HasValue) return;

			var session = TrainingSessionManager.Instance.GetSessionOnCloud(curIndex.Value);
            // No session or Stopped shows play. Created shows stop while loading. Training shows
            // stop. Stopping shows play while loading. Any other state throws.
            switch (session?.State)
            {
                case null:
                case TrainingSession.States.Stopped:
                    IsPlayButton = true;
                    IsLoading = false;
                    break;
                case TrainingSession.States.Created:
                    IsPlayButton = false;
                    IsLoading = true;
                    break;
                case TrainingSession.States.Training:
                    IsPlayButton = false;
                    IsLoading = false;
                    break;
                case TrainingSession.States.Stopping:
                    IsPlayButton = true;
                    IsLoading = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Animator
            Animator.TrySetBool(Anim_IsPlay, IsPlayButton);
            Animator.TrySetBool(Anim_IsLoading, IsLoading);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);

            // Warnings
            WarningText = CheckValidLevel(level);
            Animator.TrySetBool(Anim_HasWarning, WarningText != null);
        }

        /// <summary>
        /// Returns the first problem found as a message, or null when the level can be trained;
        /// animation previews always pass. Characters without database data are skipped and not
        /// counted. A character whose rewards are all null, or that has any non-null invalid
        /// reward, ends the check at once with its name in the message. Example: two Animo with
        /// valid rewards, both in deep water, give sumExisting 2 and sumAntihelplessness 0, so the
        /// result is "All Animo are helpless!".
        /// </summary>
        private static string CheckValidLevel(Level level)
        {
            string error;
            if (level.LevelType == LevelTypes.AnimationPreview) error = null;
            else
            {
                var characters = level.Grid.Characters;

                var sumExisting = 0;
                var sumAntihelplessness = 0;
                foreach (var character in characters)
                {
                    var characterData = AnimoSystem.Database.Agents.Get(character.CharacterId);
                    if (characterData == null) continue;

                    sumExisting++;

					var rewards = characterData.CurrentRewards;
					// All is true on an empty collection, so a character with no reward slots also
					// fails here.
					if (rewards.All(reward => reward == null))
                    {
						error = CommonSaveData.GetCharacterName(character.CharacterId) + " doesn't have any Rewards!";
						return error;
                    }

					foreach (var reward in rewards)
					{
						if (reward != null && !reward.IsValid)
						{
							error = CommonSaveData.GetCharacterName(character.CharacterId) + " has invalid rewards!";
							return error;
						}
					}

					if (!character.IsInDeepWater) sumAntihelplessness++;
                }

                if (sumExisting == 0) error = "No Animo!";
                else if (sumAntihelplessness <= 0) error = "All Animo are helpless!";
                else error = null;
            }

            return error;
        }
    }
}
