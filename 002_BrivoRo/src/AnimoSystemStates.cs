/// <summary>
/// Ungiven is 0, what AnimoSystem.SystemState reads while no instance exists.
/// </summary>
public enum AnimoSystemStates
{
    Ungiven,
    Uninitialized,
    BadDatabase,
    FailedInitialization,
    InitializingAnalytics,
    Uninstalled,
    Installing,
    Complete
}
