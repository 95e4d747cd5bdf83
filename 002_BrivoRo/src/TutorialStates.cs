/// <summary>
/// Saved as its number, so members keep their order. Ungiven is another name for NotStarted.
/// </summary>
public enum TutorialStates
{
    NotStarted,
    CompletedIntro,
    CompletedDense,
    CompletedAll,
    Ungiven = NotStarted
}
