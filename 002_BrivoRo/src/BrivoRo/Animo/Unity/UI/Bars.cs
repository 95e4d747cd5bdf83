namespace BrivoRo.Animo.Unity.UI
{
    public enum Bars
    {
        Character,
        Item
    }
}
