using System;

/// <summary>
/// Clicking a husk of the ClickOn variant unlocks the Unlock variant instead.
/// </summary>
[Serializable]
public struct VariantUnlockRedirection
{
    public ItemVariantId ClickOn;
    public ItemVariantId Unlock;
}
