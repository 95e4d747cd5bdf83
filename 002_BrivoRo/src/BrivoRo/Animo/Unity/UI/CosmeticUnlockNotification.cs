/*
 * Shows a popup while the save data holds a last-unlocked cosmetic, fills in that cosmetic's name
 * and icon, and hides it once the value is cleared. Clearing happens through Dismiss, which the
 * blocker button calls and which Update calls once the popup has been up longer than
 * MaxUnlockDuration seconds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class CosmeticUnlockNotification : AnimoUIElement
    {
        public float MaxUnlockDuration = 10;

        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsActive;

        public Button Blocker;

        public TextMeshProUGUI CosmeticName;

        public Image CosmeticIcon;


        /// <summary>
        /// Seconds the current popup has been shown; null while nothing is shown, so the next
        /// unlock starts counting from zero.
        /// </summary>
        private float? UnlockTime;

        public override bool IsShowing { get; set; }

        protected override void Awake()
        {
            base.Awake();

            Blocker.onClick.AddListener(Dismiss);
        }

        public void Dismiss()
        {
            // Visibility is derived from this field each frame, so clearing it hides the popup on
            // the next Update.
            CommonSaveData.LastUnlockedCosmetic = null;
        }

        private void Update()
        {
            var id = CommonSaveData.LastUnlockedCosmetic;

            Animator.TrySetBool(Anim_IsActive, IsShowing);

            IsShowing = id != null;

            if (!IsShowing)
            {
                UnlockTime = null;
                return;
            }

            UnlockTime ??= 0;
            UnlockTime += Time.deltaTime;
            if (UnlockTime > MaxUnlockDuration) Dismiss();

            var cosmetic = PrefabLibrary.Instance.GetCosmetic(id);

            CosmeticName.text = cosmetic ? cosmetic.Label : null;
            CosmeticIcon.sprite = cosmetic ? cosmetic.Icon : null;
        }
    }
}
