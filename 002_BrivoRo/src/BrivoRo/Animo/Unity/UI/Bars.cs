/*
 * Which bar is open: Character, Item, or None for neither.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public enum Bars
    {
        None,
        Character,
        Item
    }
}
