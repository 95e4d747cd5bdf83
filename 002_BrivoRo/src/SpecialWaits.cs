/// <summary>
/// Values of the animator's SpecialWait integer; 0 is left for no special wait.
/// </summary>
public enum SpecialWaits
{
    QuestStart = 1,
    QuestComplete,
    QuestFailed,
    CinematicWait
}
