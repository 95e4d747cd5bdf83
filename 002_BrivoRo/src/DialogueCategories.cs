/// <summary>
/// Dialogue categories, with Unused as the default value 0.
/// </summary>
public enum DialogueCategories
{
    Unused,
    Incidental,
    Tutorial,
    Island,
    Quest,
    Cinematic,
    StoryState,
    Items
}
