/// <summary>
/// Island types, with QuestIsland first as the default value 0.
/// </summary>
public enum IslandTypes
{
    QuestIsland,
    MainIsland,
    AnimationPreview
}
