/*
 * Cosmetics tab of the character panel, where each carousel edits one cosmetic slot of the
 * selected character. Selections flow from carousel events into the save data, and Update pushes
 * the saved ids back to the carousels every frame.
 */
using System.Collections.Generic;

namespace BrivoRo.Animo.Unity.UI
{
    public class CosmeticsPanel : CharacterPanelTab
    {
        public List<CosmeticSlotCarousel> Carousels = new List<CosmeticSlotCarousel>();
        public override CharacterPanelTabs Tab => CharacterPanelTabs.Cosmetics;

        protected override void Awake()
        {
            base.Awake();

            foreach (var it in Carousels)
            {
                it.OnCosmeticSelected += OnCosmeticSelected;
            }
        }

        /// <summary>
        /// Boxes without a cosmetic are ignored, and re-selecting the slot's saved id returns
        /// before saving, so the photo booth is only told about real changes.
        /// </summary>
        private void OnCosmeticSelected(CosmeticSlotCarousel carousel, CosmeticBox box)
        {
            if (!box.CharacterCosmetic) return;
            var cosmeticData = CommonSaveData.GetCosmeticData(AnimoUI.SelectedCharacterId);
            var slotId = carousel.SlotId;
            var boxId = box.CharacterCosmetic.CosmeticId;
            var savedId = cosmeticData.GetCosmeticId(slotId);

            if (savedId == boxId) return;
            cosmeticData.SetCosmeticId(slotId, boxId);

            CommonSaveData.SetCosmeticData(cosmeticData);

            AnimoUI.PhotoBooth.OnCosmeticChanged();
        }

        private void Update()
        {
            if (!AnimoUI.SelectedCharacterId.HasValue) return;

            var library = PrefabLibrary.Instance;
            var cosmeticData = CommonSaveData.GetCosmeticData(AnimoUI.SelectedCharacterId);

            foreach (var it in Carousels)
            {
                var slot = library.GetCosmeticSlot(it.SlotId);
                it.SelectedCosmeticId = cosmeticData.GetCosmeticId(it.SlotId);
                // Carousels whose slot id the library cannot resolve are hidden.
                it.IsShowing = slot != null;
            }
        }
    }
}
