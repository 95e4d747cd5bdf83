/// <summary>
/// Quest results, with None as the default value 0.
/// </summary>
public enum QuestResults
{
    None,
    Complete,
    Failed,
    Reset
}
