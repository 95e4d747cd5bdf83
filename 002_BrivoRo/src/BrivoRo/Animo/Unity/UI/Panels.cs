/*
 * Which panel is open, with None when no panel is.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public enum Panels
    {
        None,
        Character,
        Item,
        Info,
        Settings
    }
}
