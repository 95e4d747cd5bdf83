/// <summary>
///     The QuestAsset for the OneSeedQuest.
/// </summary>
public class OneSeedQuest : QuestAsset<OneSeedQuestBehaviour>
{
    /// <summary>
    /// Default target count; progress divides by it, so zero divides by zero.
    /// </summary>
    public int NumTreesToPlant = 20;
}
