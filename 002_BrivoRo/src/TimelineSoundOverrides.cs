/// <summary>
/// Timeline sound modes: Default (0), Mute or Override.
/// </summary>
public enum TimelineSoundOverrides
{
    Default,
    Mute,
    Override
}
