/// <summary>
/// Imogen's tablet states: None by default, or Reading.
/// </summary>
public enum ImogenTabletStates
{
    None,
    Reading
}
