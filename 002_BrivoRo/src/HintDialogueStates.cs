/// <summary>
/// Hint dialogue states, with Off as the default value 0.
/// </summary>
public enum HintDialogueStates
{
    Off,
    Hint,
    PendingCinematic
}
