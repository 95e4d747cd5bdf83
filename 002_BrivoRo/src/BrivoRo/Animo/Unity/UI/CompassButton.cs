/*
 * Button for one compass sensor slot of the selected character. SetData binds the slot's current
 * target, an item type plus variant, and the slot index. Update shows the button only when a
 * target is bound and picks its icon, previewing the hovered option while the selector popup is
 * open. As a selector source it lists options as unlocked character variants, then one
 * any-character entry, then unlocked item types. GetUnlockedItemFromOptionIndex maps a chosen
 * index back to a target. Closing the popup on an option writes compass keys into the agent's
 * sensor config and saves the agent. Clicks are refused while the selected character is training.
 */
#region
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
#endregion

namespace BrivoRo.Animo.Unity.UI {
    public class CompassButton : AnimoButtonElement, ISelectorSource {

        #region Public Data

        public Image IconImage;

        #region Animator

        [Header("Animator")]
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsEnabled;

        [AnimatorParameter]
        public int Anim_OnRefresh;

        #endregion
        #endregion

        #region Private Data

        /// <summary>
        /// Null means the slot has no compass, and Update then hides the button.
        /// </summary>
        private ItemVariantId? _data;

        /// <summary>
        /// Only read while _isOpen is true.
        /// </summary>
        private ItemVariantId? _hoveredData;

        private bool _isOpen = false;

        #endregion

        #region Public Properties
        
        public override bool IsShowing { get; set; }

        public int CompassIndex { get; private set; }

        #endregion
        #region Private Properties

        private bool IsCharTraining => AnimoUI.SelectedCharacterId is {} charId && TrainingSessionManager.Instance.IsAgentTraining(charId);

        /// <summary>
        /// For character sensors, variant 0 means any character. Other variants use the saved
        /// character name and fall back to the asset's AutonimoName.
        /// </summary>
        private string GetDataDisplayName() {
            if (_data == null) return string.Empty;
            if (_data.Value.Item != TypeIds.CharacterSensor) return PrefabLibrary.Instance.GetItemAsset(_data.Value.Item)?.DisplayName ?? "Item";
            return _data.Value.VariantIndex == 0
                ? "Any Character"
                : CommonSaveData.GetCharacterName(_data.Value.VariantIndex) ?? PrefabLibrary.Instance.GetCharacterAsset(_data.Value.VariantIndex).AutonimoName;
        }

        #endregion

        #region Implementation of IAnimoUIElement

        public override string ToolTip => IsCharTraining ? "Can't change compasses while the character is training" : "Compass: " + GetDataDisplayName();

        #endregion

        #region Engine Hooks

        private void Update() {
            IsShowing = _data != null;
            Animator.TrySetBool(Anim_IsEnabled, IsShowing);
            var assets = PrefabLibrary.Instance;
            // While the popup is open the hovered option is previewed. With nothing hovered the
            // bound target shows.
            var data = _isOpen ? _hoveredData ?? _data : _data;
            IconImage.sprite = data?.Item switch {
                null => assets.EmptyItemAffinitySprite,
                TypeIds.CharacterSensor => data.Value.VariantIndex == 0
                    ? PrefabLibrary.Instance.AnyAnimoIcon
                    : assets.GetCharacterAsset(data.Value.VariantIndex).Icon,
                _ => assets.GetItemVariant(CommonSaveData.GetTitularItemVariant(data.Value.Item))?.Icon,
            };
        }
        #endregion

        #region Public Methods

        public void SetData(ItemVariantId? data, int compassIndex) {
            // The refresh trigger fires only when the target changes to a non-null value. Clearing
            // the slot does not fire it.
            if (data != _data && data != null) Animator.TrySetTrigger(Anim_OnRefresh);
            _data = data;
            CompassIndex = compassIndex;
        }
        #endregion
        #region Private Methods

        protected override void OnButtonClick() {
            if (IsCharTraining) return;
            _isOpen = true;
            AnimoUI.SelectorPopUp.Show(this);
        }
        #endregion

        #region Implementation of ISelectorSource

        public RectTransform GetSelectorAnchor() => (RectTransform)transform;

        /// <summary>
        /// Example: 3 unlocked character variants and 2 item ids give 6 options. Indexes 0 to 2 are
        /// characters, 3 is the any entry, and 4 to 5 are items.
        /// </summary>
        public int GetSelectorCount() { 
            return AnimoUI.UnlockedCharacterVariants.Count +
                1 + AnimoUI.UnlockedItemIds.Count;
        }

        private static Dictionary<(TypeIds, int), string> stringCache = new Dictionary<(TypeIds, int), string>();
        public (string, Sprite) GetSelectorInfo(int optionIndex) {
            var (itemId, charIdx) = GetUnlockedItemFromOptionIndex(optionIndex);
            // Thrown for any index that maps to nothing, including every index when no character
            // is selected.
            if (itemId == null) throw new Exception("Invalid option index");
            if (itemId == TypeIds.CharacterSensor) {
                // A null character index is the any-character entry.
                if (charIdx == null) return ("Any Animo", PrefabLibrary.Instance.AnyAnimoIcon);
                var asset = PrefabLibrary.Instance.GetCharacterAsset(charIdx);
                var pic = asset.Icon;
                var name = CommonSaveData.GetCharacterName(charIdx);
                if (pic == null) Debug.LogError("No char pic");
                if (name == null) Debug.LogError("No char tooltip");
                return (name, pic);
            }
            // Item options take their icon from the item's titular variant and their tooltip from
            // the item asset's display name.
            var target = CommonSaveData.GetTitularItemVariant(itemId.Value);
            var assetData = PrefabLibrary.Instance.GetItemAsset(itemId);
            var icon = PrefabLibrary.Instance.GetItemVariant(target)?.Icon;
            var tooltip = assetData?.DisplayName;
            return (tooltip, icon);
        }

        /// <summary>
        /// A null or unmapped index clears the preview. Character options preview their variant,
        /// while the any entry and items preview variant 0, which Update draws as the any icon for
        /// character sensors.
        /// </summary>
        public void OnSelectorHover(int? optionIndex) {
            if (optionIndex == null) {
                _hoveredData = null;
            }
            var (item, varidx) = GetUnlockedItemFromOptionIndex(optionIndex);
            if (item == null) _hoveredData = null;
            else _hoveredData = new ItemVariantId(item.Value, varidx ?? 0);
        }

        public void OnSelectorClose(int? optionIndex) {
            // Cleared first so the preview ends even when nothing is written.
            _isOpen = false;
            if (AnimoUI.SelectedCharacterId is null) return;
            var (item, varidx) = GetUnlockedItemFromOptionIndex(optionIndex);
            if (item == null) return;
            var agent = AnimoSystem.Database.Agents.Get(AnimoUI.SelectedCharacterId.Value);
            if (agent == null) return;
            var sensorConfig = agent.GetCompassSensorConfig(CompassIndex);
            if (sensorConfig == null) return;
            // The any entry and item options both set IgnoreCompassVariantId to true and leave the
            // previous CompassVariantId in place.
            sensorConfig["CompassTypeId"] = (int)item;
            if (varidx is null) sensorConfig["IgnoreCompassVariantId"] = true;
            else {
                sensorConfig["CompassVariantId"] = varidx.Value;
                sensorConfig["IgnoreCompassVariantId"] = false;
            }
            // Saves the agent so the new compass target is stored.
            AnimoSystem.Database.Agents.Update(agent);
        }

        /// <summary>
        /// Example with 3 character variants: index 1 gives (CharacterSensor, variants[1]), 3 gives
        /// (CharacterSensor, null), and 5 gives items[5 - 3 - 1 = 1]. Index 6, a negative index or
        /// no selected character gives (null, null).
        /// </summary>
        private (TypeIds? itemId, int? charIdx) GetUnlockedItemFromOptionIndex(int? optionIndex) {
            if (AnimoUI.SelectedCharacterId == null || optionIndex == null) return (null,null);
            if(
                optionIndex >= 0 &&
                optionIndex < AnimoUI.UnlockedCharacterVariants.Count) return (TypeIds.CharacterSensor, AnimoUI.UnlockedCharacterVariants[optionIndex.Value]);

            if (optionIndex == AnimoUI.UnlockedCharacterVariants.Count) 
                return (TypeIds.CharacterSensor, null);

            if (optionIndex > AnimoUI.UnlockedCharacterVariants.Count
                && optionIndex < GetSelectorCount()) {
                var idx = optionIndex.Value - AnimoUI.UnlockedCharacterVariants.Count - 1;
                var item = AnimoUI.UnlockedItemIds[idx];
                return (item, null);
            }

            return (null, null);
        }
        
        /// <summary>
        /// One divider after the character variants, just before the any-character entry.
        /// </summary>
        public void GetDividerPositions(List<int> outPositions) {
            outPositions.Add(AnimoUI.Instance.UnlockedCharacterVariants.Count);
        }

        #endregion
    }
}
