/*
 * Lets the player pick, through the selector pop-up, which item type a training cloud must contain
 * to keep training, or none. Each frame, Update rebuilds the options from the items in the level,
 * leaving out walls. It also reads the first required object from the current cloud's end
 * conditions for the icon and tooltip. Choosing an option rewrites the cloud's required objects to
 * hold at most that one item and saves the level. Nothing is written while the cloud is playing.
 */
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class RequiredItemConditionButton : AnimoButtonElement, ISelectorSource
    {
        public RectTransform SelectorAnchor;
        public Image SelectedImage;
        [Header("None")] public Sprite NoneSprite;

        /// <summary>
        /// Null means no required item; only Update sets it.
        /// </summary>
        private TypeIds? _requiredItem;

        private readonly List<TypeIds> _destructibleTypes = new List<TypeIds>();

        public RectTransform GetSelectorAnchor() => SelectorAnchor;
        /// <summary>
        /// Option 0 is always "none", so there is one more option than item types, and option i
        /// maps to _destructibleTypes[i - 1].
        /// </summary>
        public int GetSelectorCount() => _destructibleTypes.Count + 1;

        public (string, Sprite) GetSelectorInfo(int optionIndex)
            => optionIndex == 0 ? GetInfo(null) : GetInfo(_destructibleTypes[optionIndex - 1]);

        private (string, Sprite) GetInfo(TypeIds? id)
        {
            if (!id.HasValue) return ("Do not reset training based on items", NoneSprite);
            // An item type with no asset is shown as "???" with the none sprite.
            var info = PrefabLibrary.Instance.GetItemAsset(id.Value)?.GetInfo() ?? ("???", NoneSprite);
            return ("Reset Training when no " + info.Item1 + " are present", info.Item2);
        }

        public void OnSelectorHover(int? optionIndex)
        {
        }

        public void OnSelectorClose(int? optionIndex)
        {
            // A null index means the pop-up closed without a choice, and the condition is left
            // unchanged.
            if (optionIndex != null)
                UpdateCondition(optionIndex == 0 ? (TypeIds?) null : _destructibleTypes[optionIndex.Value - 1]);
        }

        public override string ToolTip => GetInfo(_requiredItem).Item1;

        private void UpdateCondition(TypeIds? availableItem)
        {
            var level = LevelManager.TrainingCloud.CurrentCloud;
            if (level == null) return;
            if (level.Level.IsPlaying) return;

            var data = level.LevelData;
            // Cleared first so the set never holds more than the chosen item; choosing option 0
            // leaves it empty.
            data.EndConditions.RequiredObjects.Clear();
            if (availableItem != null)
            {
                data.EndConditions.RequiredObjects.Add(availableItem.Value);
            }

            level.SaveLevel();
        }

        public void GetDividerPositions(List<int> outPositions)
        {
        }

        protected override void OnButtonClick()
        {
            var level = LevelEditor.Level;
            if (level is null) return;
            // The pop-up opens only while the editor's level is not playing.
            if (!level.IsPlaying) AnimoUI.SelectorPopUp.Show(this);
        }

        private void Update()
        {
            // Reset every frame so the tooltip falls back to the "none" text when no training
            // cloud is open.
            _requiredItem = null;

            var level = LevelManager.Level;

            // Update stuff
            _destructibleTypes.Clear();
            // Rebuilt before the level checks, so the options stay current even outside a training
            // cloud.
            foreach (var type in AnimoUI.CurrentItemsInLevel)
            {
                if (type == TypeIds.Wall) continue;
                _destructibleTypes.Add(type);
            }

            if (!level) return;
            if (level.LevelType != LevelTypes.TrainingCloud) return;

            var data = LevelManager.TrainingCloud.CurrentCloud.LevelData;
            var reqItems = data.EndConditions.RequiredObjects;

            SelectedImage.gameObject.SetActive(reqItems.Count > 0);
            if (reqItems.Count > 0)
            {
                // Only the first required object is read; UpdateCondition keeps at most one.
                using var enumerator = reqItems.GetEnumerator();
                enumerator.MoveNext();
                _requiredItem = enumerator.Current;
                SelectedImage.sprite = PrefabLibrary.Instance.GetItemAsset(_requiredItem.Value)?.Icon ?? NoneSprite;
            }
        }
    }
}
