/*
 * Each frame this component shows one cosmetic out of the child cosmetics in its slot, choosing it
 * from the saved cosmetic data of the parent character, and hides the rest.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class CosmeticSlot : MonoBehaviour
{
    [FormerlySerializedAs("Character")]
    public CharacterAnimation CharAnimation;
    public CosmeticSlotIds SlotId;

    public List<CharacterCosmetic> Cosmetics = new List<CharacterCosmetic>();

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor; it fills the
    /// references from the hierarchy.
    /// </summary>
    void Reset()
    {
        if (!CharAnimation)
            CharAnimation = GetComponentInParent<CharacterAnimation>();
        
        Cosmetics = GetComponentsInChildren<CharacterCosmetic>().ToList();
    }

    void Awake()
    {
        if (!CharAnimation)
            CharAnimation = GetComponentInParent<CharacterAnimation>();
    }

    void Update()
    {
        if (!CharAnimation)
            return;
        
        // The lookup creates and stores cosmetic data for a character that has none yet.
        var cosmeticData = CommonSaveData.GetCosmeticData(CharAnimation.CharacterId);
        var cosmeticId = cosmeticData?.GetCosmeticId(SlotId);
        if (string.IsNullOrEmpty(cosmeticId))
            cosmeticId = Cosmetics.Count > 0 ? Cosmetics[0].CosmeticId : null;

        foreach (var cosmetic in Cosmetics)
        {
            if (!cosmetic)
                continue;
            
            cosmetic.gameObject.SetActive(cosmetic.CosmeticId == cosmeticId);
        }
    }

    /// <summary>
    /// A linear search by ID that returns null when nothing matches.
    /// </summary>
    public CharacterCosmetic GetCosmetic(string cosmeticId)
    {
	    foreach (var cosmetic in Cosmetics)
	    {
            if (cosmetic.CosmeticId == cosmeticId)
                return cosmetic;
	    }

	    return null;
    }
}
