/*
 * Popup for a newly discovered item. It latches the save data's last unlocked item into ShownId,
 * shows that variant's name, icon and action badges, and closes on a blocker click or after
 * MaxUnlockDuration seconds. While one item is shown, newer unlocks wait in the save data and
 * appear once ShownId is cleared.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class DiscoverItemNotification : AnimoUIElement
    {
        public float MaxUnlockDuration = 10;
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsActive;

        public TextMeshProUGUI ItemName;

        public Image Icon;

        public Button Blocker;

        public List<ActionBadge> Badges;


        private ItemVariantId? ShownId;
        private float? UnlockTime;

        public override bool IsShowing { get; set; }


        protected override void Awake()
        {
            base.Awake();

            Blocker.onClick.AddListener(OnDismiss);
        }

        private void OnDismiss()
        {
            // Clears the save field only if it still holds the shown item, so an item unlocked
            // while the popup was up is kept and latched on the next frame.
            if (ShownId == CommonSaveData.LastUnlockedItem) CommonSaveData.LastUnlockedItem = null;

            ShownId = null;
        }

        protected void Update()
        {
            if (ShownId == null && CommonSaveData.LastUnlockedItem != null)
            {
                UnlockTime = 0;
                ShownId = CommonSaveData.LastUnlockedItem;
            }

            IsShowing = ShownId != null;
            Animator.TrySetBool(Anim_IsActive, IsShowing);

            if (ShownId != null)
            {
                UnlockTime += Time.deltaTime;
                if (UnlockTime > MaxUnlockDuration) OnDismiss();
            }

            var library = PrefabLibrary.Instance;
            var asset = library.GetItemAsset(ShownId?.Item);
            var variant = asset?.GetVariant(ShownId.Value.VariantIndex);

            // With nothing resolvable, the texts and badges keep their last values while the
            // animator plays the hide state.
            if (variant == null) return;


            ItemName.text = variant?.Name ?? string.Empty;
            Icon.sprite = variant?.Icon;

            for (var i = 0; i < Badges.Count; i++)
            {
                var badge = Badges[i];
                var action = asset == null ? null : asset.Actions.Count > i ? asset.Actions[i] : null;
                badge.IsShowing = action != null;
                if (action != null) badge.Action = action;
            }
        }
    }
}
