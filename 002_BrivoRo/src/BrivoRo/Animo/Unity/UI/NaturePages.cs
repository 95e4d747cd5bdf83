namespace BrivoRo.Animo.Unity.UI
{
    /// <summary>
    /// Sent to the nature panel's animator as its number.
    /// </summary>
    public enum NaturePages
    {
        None,
        Vision,
        Network,
        Actions
    }
}
