using System;

/// <summary>
/// An item variant that an island unlocks; IsKey marks it as the island's key item.
/// </summary>
[Serializable]
public struct VariantUnlockInfo
{
    public ItemVariantId Id;
    public bool IsKey;
}
