/// <summary>
/// Info is what HelpBox shows when no type is given.
/// </summary>
public enum HelpBoxMessageType
{
    None,
    Info
}
