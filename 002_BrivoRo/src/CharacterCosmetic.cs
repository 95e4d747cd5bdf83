/*
 * CharacterCosmetic tags a cosmetic object with an id, label and icon; it counts as unlocked if it
 * is auto-unlocked or save data records its id. CharacterCosmeticData holds, for one character,
 * the chosen cosmetic id per slot, read and written through the slot enum.
 */
using UnityEngine;

public class CharacterCosmetic : MonoBehaviour
{
    public string CosmeticId;
    public string Label;
    public Sprite Icon;
    public bool IsAutoUnlocked;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor; empty id and label are
    /// filled from the object's name.
    /// </summary>
    private void Reset()
    {
        if(string.IsNullOrEmpty(CosmeticId)) CosmeticId = name;
        if(string.IsNullOrEmpty(Label)) Label = name;
    }

    public bool IsUnlocked() => IsAutoUnlocked || CommonSaveData.IsCosmeticUnlocked(CosmeticId);
}

[System.Serializable]
public class CharacterCosmeticData
{
    public int CharacterId;
    public string HatId, CapeId, GloveId, ShoeId;

    /// <summary>
    /// None reads as no cosmetic and returns null, while a value outside the enum throws.
    /// </summary>
    public string GetCosmeticId(CosmeticSlotIds slotId)
    {
        return slotId switch
        {
            CosmeticSlotIds.None => null,
            CosmeticSlotIds.Hat => HatId,
            CosmeticSlotIds.Cape => CapeId,
            CosmeticSlotIds.Glove => GloveId,
            CosmeticSlotIds.Shoe => ShoeId,
            _ => throw new System.ArgumentOutOfRangeException(nameof(slotId), slotId, null)
        };
    }

    /// <summary>
    /// Unlike GetCosmeticId, setting the None slot throws instead of being ignored.
    /// </summary>
    public void SetCosmeticId(CosmeticSlotIds slot, string id)
    {
        switch (slot)
        {
            case CosmeticSlotIds.Hat:
                HatId = id;
                break;
            case CosmeticSlotIds.Cape:
                CapeId = id;
                break;
            case CosmeticSlotIds.Glove:
                GloveId = id;
                break;
            case CosmeticSlotIds.Shoe:
                ShoeId = id;
                break;
            case CosmeticSlotIds.None:
            default:
                throw new System.ArgumentOutOfRangeException(nameof(slot), slot, null);
        }
    }
}
