/*
 * Simulation-speed picker for training-cloud levels. A click opens the shared selector pop-up,
 * which is fed from the sorted Speeds list. Choosing an option writes its multiplier to
 * LevelEditor.CloudSpeed. Every frame, Update reads that value back and shows the icon of the
 * nearest listed speed, so the icon follows the current value whatever set it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
	public class SpeedButton : AnimoButtonElement, ISelectorSource
	{
		[Serializable]
		public class Speed
		{
			public Sprite Icon;
			public float Multiplier;

			public (string, Sprite) GetInfo() => (ToolTip, Icon);

			/// <summary>
			/// Exactly 1 gets a fixed label; other values keep at most one decimal, e.g. 1.5 gives
			/// "1.5x" and 2 gives "2x".
			/// </summary>
			public string ToolTip => Multiplier switch
			{
				1f => "Regular Speed",
				_ => $"{Multiplier:0.#}x"
			};
		}

		public List<Speed> Speeds;
		public Image SelectedImage;
		public RectTransform SelectorAnchor;
		
		public override string ToolTip => "Simulation Speed (Does not speed up training)";

		protected override void Awake()
		{
			base.Awake();
			// Sorting ascending makes the selector options run from slowest to fastest.
			Speeds.Sort((a, b) => a.Multiplier.CompareTo(b.Multiplier));
		}

		protected override void OnButtonClick() => AnimoUI.SelectorPopUp.Show(this);

		private void Update()
		{
			if (!LevelManager.Level) return;

			if (LevelManager.Level.LevelType != LevelTypes.TrainingCloud)
				return;

			var cloudSpeed = LevelEditor.CloudSpeed;
			Speed closestSpeed = null;
			// This is a linear nearest-value search. Only a strictly smaller difference replaces
			// the current pick, so ties keep the earlier, slower entry. E.g. a cloud speed of 1.7
			// among 1, 2 and 4 picks 2.
			foreach (var speed in Speeds)
			{
				if (closestSpeed == null)
					closestSpeed = speed;
				else
				{
					var previousDif = Mathf.Abs(cloudSpeed - closestSpeed.Multiplier);
					var newDif = Mathf.Abs(cloudSpeed - speed.Multiplier);
					if (newDif < previousDif)
						closestSpeed = speed;
				}
			}

			if (closestSpeed != null)
				SelectedImage.sprite = closestSpeed.Icon;
		}


		// SELECTOR IMPLEMENTATION
		public RectTransform GetSelectorAnchor() => SelectorAnchor;
		public int GetSelectorCount() => Speeds.Count;
		public (string, Sprite) GetSelectorInfo(int optionIndex) => Speeds[optionIndex].GetInfo();
		public void OnSelectorHover(int? optionIndex) { }
		public void OnSelectorClose(int? optionIndex)
		{
			if (optionIndex != null)
				UpdateSpeed(Speeds[optionIndex.Value]);
		}

		public void GetDividerPositions(List<int> outPositions) { }

		private void UpdateSpeed(Speed speed) => LevelEditor.CloudSpeed = speed.Multiplier;
	}
}
