/*
 * A row of cosmetic boxes for one slot. Each frame it fills box i with the slot's i-th cosmetic. A
 * box shows as locked when that cosmetic is missing or not unlocked. The box whose cosmetic id
 * equals SelectedCosmeticId is marked selected. Box clicks are raised again with the carousel
 * attached, and SelectedCosmeticId is not changed here.
 */
#region
using System;
using System.Collections.Generic;
#endregion

namespace BrivoRo.Animo.Unity.UI {
    public class CosmeticSlotCarousel : AnimoUIElement {

        #region Public Data
        
        public CosmeticSlotIds SlotId;
        
        public List<CosmeticBox> CosmeticBoxes = new();
        
        #endregion
        
        #region Private Data

        public string SelectedCosmeticId = null;

        #endregion
        
        #region Events
        
        public event Action<CosmeticSlotCarousel, CosmeticBox> OnCosmeticSelected; 

        #endregion

        #region Engine Hooks

        protected override void Awake() {
            base.Awake();
            // Wired once in Awake, so boxes added to the list later do not forward clicks.
            foreach (var box in CosmeticBoxes) {
                box.OnClick += OnCosmeticBoxClicked;
            }
        }

        #endregion

        #region Callbacks

        private void OnCosmeticBoxClicked(CosmeticBox box) {
            OnCosmeticSelected?.Invoke(this, box);
        }

        #endregion

        #region Private Methods

        void Update() {
            var slot = PrefabLibrary.Instance.GetCosmeticSlot(SlotId);
            // When no slot asset is found the boxes keep their previous state.
            if(!slot) return;
            
            for (int i = 0; i < CosmeticBoxes.Count; i++) {
                var box = CosmeticBoxes[i];
                // Example: with 5 boxes and 3 cosmetics, boxes 3 and 4 get null and show as
                // locked.
                var cosmetic = i < slot.Cosmetics.Count ? slot.Cosmetics[i] : null;
                if (cosmetic && !cosmetic.IsUnlocked()) cosmetic = null;
                box.CharacterCosmetic = cosmetic;
                // Locked boxes are never selected, even when SelectedCosmeticId names their
                // cosmetic.
                box.IsSelected = cosmetic
                                 && cosmetic.CosmeticId == SelectedCosmeticId;
            }
        }
        
        #endregion
    }
}
