/*
 * Item library panel. A grid lists the library items the save data has unlocked, and the selected
 * ItemVariantId drives a large preview with name, description, action badges and variant buttons.
 * Clicking a grid box selects its item and, while the item bar is showing, also places it in the
 * item tool's current slot. Update rebuilds all of this every frame from the library and save
 * data.
 */
using System.Collections.Generic;
using TMPro;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class ItemPanel : AnimoPanelElement
    {
        public ItemVariantId ItemVariantId { get; set; }

        public override bool IsShowing
        {
            get => base.IsShowing;
            set
            {
                // Only a hidden-to-shown change reseeds the selection; setting the same value
                // again does nothing.
                if (base.IsShowing == value) return;

                base.IsShowing = value;
                if (value) OnOpenPanel();
            }
        }

        public Image BigItemImage;

        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI DescriptionText;

        public List<ActionBadge> ActionBadges;
        public List<VariantButton> VariantButtons;
        public List<ItemBox> ItemGridBoxes;

        [AnimatorParameter]
        public int Anim_IsStatusVisible;

        private void OnOpenPanel()
        {
            // Falls back in order: the tool's item to place, then the first grid box's item, then
            // variant 0 of the cannon type.
            ItemVariantId = LevelEditor.ItemTool.ItemToPlace ?? ItemGridBoxes[0].ItemVariantId ??
                   new ItemVariantId(TypeIds.Cannon, 0);
        }

        protected override void Awake()
        {
            base.Awake();

            foreach (var it in ItemGridBoxes)
            {
                it.OnClick += OnBoxClick;
            }
        }

        private void OnBoxClick(ItemBox box)
        {
            if (box.ItemVariantId != null)
            {
                ItemVariantId = box.ItemVariantId.Value;

                if (AnimoUI.ItemBar.IsShowing)
                {
                    LevelEditor.ItemTool.SetItemAtCurrentSlot(ItemVariantId);
                }
            }
        }

        protected override void Update()
        {
            base.Update();
            Animator.TrySetBool(Anim_IsStatusVisible, AnimoUI.StatusPanel.IsShowingPanel);

            var lib = PrefabLibrary.Instance;
            var items = lib.Items;

            //
            // Item Grid
            //

            for (var i = 0; i < ItemGridBoxes.Count; i++)
            {
                var box = ItemGridBoxes[i];

                // Hide if no more data
                if (i >= items.Count)
                {
                    box.IsShowing = false;
                    continue;
                }

                // Check visibility
                var itemAsset = items[i];

                // Listed only when its type is unlocked in the save data and the asset either can
                // be unlocked or dev mode is on.
                var isUnlocked = CommonSaveData.IsItemUnlocked(itemAsset.ObjectType) &&
                                 (itemAsset.CanBeUnlocked || EditorPrefUtils.IsDevMode);
                box.IsShowing = isUnlocked;
                // Grid box i stands for library item i, so selection compares item types and
                // ignores the variant index.
                box.IsSelected = ItemVariantId.Item == box.ItemVariantId?.Item;
                box.SetItem(itemAsset.GetVariantId());
            }

            //
            // Selected Item
            //

            var asset = lib.GetItemAsset(ItemVariantId.Item);
            if (asset == null) return;

            var variant = asset.GetVariant(ItemVariantId.VariantIndex);

            BigItemImage.sprite = variant.Icon;
            TitleText.text = variant.Name;
            DescriptionText.text = asset.Description;

            // Badge i shows action i; badges past the asset's action count are hidden.
            for (var i = 0; i < ActionBadges.Count; i++)
            {
                var actionBadge = ActionBadges[i];
                if (i >= asset.Actions.Count)
                {
                    actionBadge.IsShowing = false;
                    continue;
                }

                actionBadge.IsShowing = true;
                actionBadge.Action = asset.Actions[i];
            }

            // The pooled copy is built with the unlock check as its predicate and is disposed by
            // the using declaration when Update returns. Button i then shows entry i, hidden when
            // it is not shown in the library and dev mode is off.
            using var pool = asset.Variants.GetPooledCopy(it => CommonSaveData.IsItemUnlocked(it.Id));
            for (var i = 0; i < VariantButtons.Count; i++)
            {
                var variantButton = VariantButtons[i];


                if (i >= pool.List.Count)
                {
                    variantButton.IsShowing = false;
                    continue;
                }

                var itemVariant = pool.List[i];
                var isUnlocked = CommonSaveData.IsItemUnlocked(itemVariant.Id) &&
                                 (itemVariant.IsShownInLibrary || EditorPrefUtils.IsDevMode);
                variantButton.IsShowing = isUnlocked;
                variantButton.Variant = itemVariant;
            }
        }
    }
}
