/// <summary>
/// Cosmetic slots; None is 0, so MainCanvas counts real slots from 1.
/// </summary>
public enum CosmeticSlotIds
{
    None,
    Hat,
    Cape,
    Glove,
    Shoe
}
