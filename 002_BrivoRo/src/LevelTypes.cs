/// <summary>
/// Level types; MainIsland is 0 here but 1 in IslandTypes.
/// </summary>
public enum LevelTypes
{
    MainIsland,
    QuestIsland,
    AnimationPreview,
    TrainingCloud
}
