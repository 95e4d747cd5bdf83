/*
 * Picker for one wiggle setting of the current training cloud, chosen by WiggleType. The options
 * come from the prefab library for that type. The selector pop-up opens only while a level exists
 * and is not playing. Choosing an option writes a new chance and amount pair into the cloud's
 * level data. Update matches the stored pair back to an option index to set the icon and tooltip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
	public class WiggleButton : AnimoButtonElement, ISelectorSource
	{
		public RectTransform SelectorAnchor;
		public Image SelectedImage;

		[Header("Wiggle")]
		public WiggleTypes WiggleType;
		public int SelectedOption = 0;

		/// <summary>
		/// The list is fetched from the prefab library again on every access.
		/// </summary>
		public List<WiggleOption> Options => PrefabLibrary.Instance.WiggleOptions.GetWiggleOptions(WiggleType);

		private void Update()
		{
			var cloud = LevelManager.TrainingCloud.CurrentCloud;
			if (cloud == null) return;
			var wiggle = WiggleType switch
			{
				WiggleTypes.Character => cloud.LevelData.CharacterWiggle,
				WiggleTypes.Block => cloud.LevelData.BlockWiggle,
				WiggleTypes.Objects => cloud.LevelData.ObjectWiggle,
				_ => throw new ArgumentOutOfRangeException()
			};
			
			// Both amount and chance must be exactly equal as floats. With no match,
			// SelectedOption keeps its previous value.
			for (var i = 0; i < Options.Count; i++)
			{
				var option = Options[i];
				if (option.WiggleAmount == wiggle.Amount && option.WiggleChance == wiggle.Chance)
				{
					SelectedOption = i;
					break;
				}
			}

			SelectedImage.sprite = Options[SelectedOption].Icon;
		}
		
		public override string ToolTip => Options[SelectedOption].Tooltip;

		protected override void OnButtonClick()
		{
			var level = LevelEditor.Level;
			if (level is not {IsPlaying: false})
				return;
			AnimoUI.SelectorPopUp.Show(this);
		}

		public RectTransform GetSelectorAnchor() => SelectorAnchor;
		public int GetSelectorCount() => Options.Count;
		public (string, Sprite) GetSelectorInfo(int optionIndex) => Options[optionIndex].GetInfo();

		public void OnSelectorClose(int? optionIndex)
		{
			if (optionIndex is not { } index) return;

			var option = Options[index];
			var cloud = LevelManager.TrainingCloud.CurrentCloud;
			if (cloud == null) return;
			switch (WiggleType)
			{
				case WiggleTypes.Character:
					// The constructor takes chance first and amount second, the reverse of the
					// order compared in Update.
					cloud.LevelData.CharacterWiggle = new(option.WiggleChance, option.WiggleAmount);
					break;
				case WiggleTypes.Block:
					cloud.LevelData.BlockWiggle = new(option.WiggleChance, option.WiggleAmount);
					break;
				case WiggleTypes.Objects:
					cloud.LevelData.ObjectWiggle = new(option.WiggleChance, option.WiggleAmount);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public void OnSelectorHover(int? optionIndex) { }
		public void GetDividerPositions(List<int> outPositions) { }
	}
}
