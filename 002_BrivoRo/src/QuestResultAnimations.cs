/// <summary>
/// Shares the values of QuestResults, which QuestBubble casts to this type; FailedQuietly follows them.
/// </summary>
public enum QuestResultAnimations
{
    None,
    Complete,
    Failed,
    Reset,
    FailedQuietly
}
