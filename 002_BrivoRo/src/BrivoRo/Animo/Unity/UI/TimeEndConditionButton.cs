/*
 * Picker for a training cloud's step limit. A click opens the shared selector pop-up, but only
 * while a level exists and is not playing. Choosing a TimeCondition writes its StepCount into the
 * current cloud's end conditions and saves the level. Update reads the limit back every frame for
 * the icon and tooltip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
	public class TimeEndConditionButton : AnimoButtonElement, ISelectorSource
	{
		[Serializable]
		public class TimeCondition
		{
			public Sprite Icon;
			public int StepCount;

			public (string, Sprite) GetInfo() => (GetTooltipString(StepCount), Icon);
		}

		public List<TimeCondition> TimeConditions;
		public RectTransform SelectorAnchor;
		public Image SelectedImage;
		
		/// <summary>
		/// Step limit cached by Update; a null value gives the "Train Continuously" tooltip.
		/// </summary>
		private int? _currentLimit;
		
		public RectTransform GetSelectorAnchor() => SelectorAnchor;
		public int GetSelectorCount() => TimeConditions.Count;
		
		public (string, Sprite) GetSelectorInfo(int optionIndex) => TimeConditions[optionIndex].GetInfo();

		public void OnSelectorHover(int? optionIndex) { }

		public void OnSelectorClose(int? optionIndex)
		{
			if (optionIndex != null)
				UpdateTimeCondition(TimeConditions[optionIndex.Value]);
		}

		public override string ToolTip => GetTooltipString(_currentLimit);

		private void UpdateTimeCondition(TimeCondition timeCondition)
		{
			// The choice is dropped unless this is a training-cloud level with a current cloud.
			if (!LevelManager.Level) return;
			
			if (LevelManager.Level.LevelType != LevelTypes.TrainingCloud)
				return;

			var cloud = LevelManager.TrainingCloud.CurrentCloud;
			if (cloud == null) return;
			
			cloud.LevelData.EndConditions.StepLimit = timeCondition.StepCount;
			cloud.SaveLevel();
		}
		
		private static string GetTooltipString(int? stepCount) => stepCount is { } ? $"Reset Training After {stepCount} steps" : "Train Continuously";

		public void GetDividerPositions(List<int> outPositions) { }

		protected override void OnButtonClick() {
			var level = LevelEditor.Level;
			// This property pattern rejects both a null level and a level that is playing.
			if (level is not {IsPlaying: false})
				return;
			AnimoUI.SelectorPopUp.Show(this);
		}

		protected override void Awake()
		{
			base.Awake();
			
			TimeConditions.Sort((a, b) => a.StepCount.CompareTo(b.StepCount));
		}

		private void Update()
		{
			if (!LevelManager.Level) return;

			var cloud = LevelManager.TrainingCloud.CurrentCloud;
			if (cloud == null) return;

			_currentLimit = cloud.LevelData.EndConditions.StepLimit;

			// Shows the largest condition not above the limit, relying on the sort in Awake; e.g.
			// a limit of 750 among 100, 500 and 1000 shows 500. A limit below every entry keeps
			// the first entry. A null limit never breaks, because comparisons with null are false,
			// so it shows the last entry.
			var shownCondition = TimeConditions[0];
			foreach (var condition in TimeConditions)
			{
				if (condition.StepCount > _currentLimit)
					break;
				shownCondition = condition;
			}

			SelectedImage.sprite = shownCondition.Icon;
		}
	}
}
