/// <summary>
/// Snow pal wait kinds, from Normal (0) to SleepWakeUp (5).
/// </summary>
public enum SnowPalWaits
{
    Normal,
    TakeAim,
    Spawn,
    SleepIdle,
    GoToSleep,
    SleepWakeUp
}
