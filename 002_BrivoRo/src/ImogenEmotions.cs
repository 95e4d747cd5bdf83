/// <summary>
/// Imogen's emotions; Idle is the only value and the default.
/// </summary>
public enum ImogenEmotions
{
    Idle
}
