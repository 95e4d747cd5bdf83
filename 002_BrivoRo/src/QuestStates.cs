/// <summary>
/// Locked is 0, the state a quest behaviour starts in before Initialize unlocks it.
/// </summary>
public enum QuestStates
{
    Locked,
    Active,
    InProgress,
    WaitingForPartner
}
