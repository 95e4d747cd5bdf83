/*
 * Mirrors the assigned island asset every frame: its sprite, name and blurb, plus one badge per
 * unlockable variant. With no island assigned, the image and texts are blanked and every badge is
 * hidden.
 */
using TMPro;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class IslandInfoElement : AnimoUIElement
    {
        public IslandAsset Island;
        public Image IslandImage;
        public TextMeshProUGUI Title;
        public TextMeshProUGUI Description;
        [FormerlySerializedAs("IslandIcons")]
        public VariantUnlockBadge[] ItemBadges;


        public void Update()
        {
            IslandImage.sprite = Island ? Island.DisplaySprite : null;
            Title.text = Island ? Island.DisplayName : "";
            Description.text = Island ? Island.DescriptionBlurb : "";

            for (var i = 0; i < ItemBadges.Length; i++)
            {
                var badge = ItemBadges[i];
                // Badge i gets the island's i-th variant, or null past the end; the cast gives
                // both branches of the conditional one type.
                var info = !Island || i >= Island.UnlockableVariants.Count ? (VariantUnlockInfo?)null : Island.UnlockableVariants[i];
                
                badge.IsShowing = info != null;
                badge.VariantInfo = info;
            }
        }
    }
}
