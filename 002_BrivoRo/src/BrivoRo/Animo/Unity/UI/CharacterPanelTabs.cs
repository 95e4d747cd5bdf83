/*
 * The three tabs of the character panel.
 */
namespace BrivoRo.Animo.Unity.UI
{
    public enum CharacterPanelTabs
    {
        Nature,
        Cosmetics,
        Progress
    }
}
