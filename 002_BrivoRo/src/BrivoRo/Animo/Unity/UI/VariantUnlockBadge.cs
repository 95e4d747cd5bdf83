/*
 * Badge that, every frame, shows a variant's icon and sets the key-item and unlocked Animator
 * flags from VariantInfo.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
	public class VariantUnlockBadge : AnimoUIElement
	{
		public Animator Animator = null;
		[AnimatorParameter] public int Anim_IsKeyItem;
		[AnimatorParameter] public int Anim_IsUnlocked;

		public Image ItemImage;
		
		public VariantUnlockInfo? VariantInfo { get; set; }

		private void Update()
		{
			// A null VariantInfo counts as not a key item; if no variant is found, the image keeps
			// its last sprite.
			Animator.TrySetBool(Anim_IsKeyItem, VariantInfo?.IsKey ?? false);
			Animator.TrySetBool(Anim_IsUnlocked, CommonSaveData.IsItemUnlocked(VariantInfo?.Id));

			var variant = PrefabLibrary.Instance.GetItemVariant(VariantInfo?.Id);
			if (variant != null) 
				ItemImage.sprite = variant.Icon;
		}
	}
}
