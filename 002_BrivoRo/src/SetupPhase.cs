/// <summary>
/// Where the trainer's installation stands in this run of the game.
/// </summary>
public enum SetupPhase
{
    None,
    Installing,
    Done,
    Failed
}
