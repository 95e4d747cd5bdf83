/// <summary>
/// Level manager modes, with Overworld as the default value 0.
/// </summary>
public enum LevelManagerModes
{
    Overworld,
    WorldMap,
    TrainingCloud,
    MultiCloud
}
