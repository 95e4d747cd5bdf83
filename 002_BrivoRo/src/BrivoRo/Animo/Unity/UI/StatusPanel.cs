/*
 * Status panel for the selected character, refreshed every frame. Update first pushes the vision,
 * panel, action and name-bar flags into the Animator. Once a character id of 1 or more is
 * selected, it fires a refresh trigger when the selection changes and shows the saved name. It
 * fills each affinity button from the agent's compass sensor config at the same index. Last, it
 * sets the action icon from the character's behaviour in the current level.
 */
using System.Collections.Generic;
using TMPro;
using BrivoRo.Animo.Constants;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
	public class StatusPanel : AnimoPanelElement
	{
		[Header("Child Refs")]
		public Button NameButton;
		public TextMeshProUGUI NameText;
		public Image ActionImage;

		[Header("Affinity")] 
		public List<CompassButton> AffinityButtons;

		[Header("Animation")]
		[AnimatorParameter] public int Anim_OnRefresh;
		[AnimatorParameter] public int Anim_IsPanelVisible;
		[AnimatorParameter] public int Anim_IsVisionOn;
		[AnimatorParameter] public int Anim_IsActionOn;
		[AnimatorParameter] public int Anim_IsNameBarEnabled;

		/// <summary>
		/// Last selected id seen by Update, so the refresh trigger fires only once per change of
		/// selection.
		/// </summary>
		private int? _lastCharacterId;

		protected override void Awake()
		{
			base.Awake();
			NameButton.onClick.AddListener(OnNameButtonClicked);
		}

		private void OnNameButtonClicked() => AnimoUI.TogglePanel(Panels.Character);

		protected override void Update()
		{
			base.Update();

			Animator.TrySetBool(Anim_IsVisionOn, GlobalVisionShader.IsVisionEnabled);
			Animator.TrySetBool(Anim_IsPanelVisible, AnimoUI.ItemPanel.IsShowingPanel || AnimoUI.CharacterPanel.IsShowingPanel);
			Animator.TrySetBool(Anim_IsActionOn, CheckIfActionVisible());
			Animator.TrySetBool(Anim_IsNameBarEnabled, UIState.Instance.IsNameBarEnabled);

			// A null id or an id below 1 skips the rest; the animator flags above are still set.
			if (!(AnimoUI.SelectedCharacterId is { } && AnimoUI.SelectedCharacterId >= 1))
				return;

			if (AnimoUI.SelectedCharacterId != _lastCharacterId)
			{
				Animator.TrySetTrigger(Anim_OnRefresh);
				_lastCharacterId = AnimoUI.SelectedCharacterId;
			}
			
			NameText.text = CommonSaveData.GetCharacterName(AnimoUI.SelectedCharacterId);

			var agentData = AnimoSystem.Database.Agents.Get(AnimoUI.SelectedCharacterId.Value);
			if (agentData is null) return;
			for (var i = 0; i < AffinityButtons.Count; i++)
			{
				var button = AffinityButtons[i];
				var config = agentData.GetCompassSensorConfig(i);
				if (config is not null)
				{
					// Missing options fall back to the given defaults: type -1, which is logged as
					// an error, variant 0, and variant ignored. Ignoring the variant forces the
					// id's variant to 0.
					config.TryGetIntOption("CompassTypeId", out var typeId, -1);
					config.TryGetIntOption("CompassVariantId", out var variantId, 0);
					config.TryGetBoolOption("IgnoreCompassVariantId", out var ignoreVariant, true);
					if (typeId == -1)
						Debug.LogError("Invalid compass typeId property");
					else
					{
						button.SetData(new ItemVariantId((TypeIds) typeId, ignoreVariant ? 0 : variantId), i);
					}
				}
				else
					button.SetData(null, i);
			}

			var level = LevelManager.Level;
			if (!level) return;

			var characterBehaviour = level.Controller.GetCharacterBehaviour(AnimoUI.SelectedCharacterId);
			if (!characterBehaviour) return;

			var characterAction = characterBehaviour.Character.ActionTaken;
			var actionInfo = PrefabLibrary.Instance.GetActionInfo(characterAction);
			if (ActionImage)
				ActionImage.sprite = actionInfo.Icon;
		}

		/// <summary>
		/// The action icon is visible only when all of these hold: a character is selected, no
		/// panel is open, and a level is playing. The character's behaviour must also exist and be
		/// awake, not in husk mode, and not IsAutonimo.
		/// </summary>
		private bool CheckIfActionVisible()
		{
			if (AnimoUI.SelectedCharacterId == null) return false;
			if (AnimoUI.IsPanelOpen) return false;
			if (!LevelManager.Level) return false;
			if (!LevelManager.Level.IsPlaying) return false;
			var characterBehaviour = LevelManager.Level.Controller.GetCharacterBehaviour(AnimoUI.SelectedCharacterId.Value);
			return characterBehaviour != null && (!characterBehaviour.IsAsleep && !characterBehaviour.IsInHuskMode && !characterBehaviour.IsAutonimo);
		}
	}
}
