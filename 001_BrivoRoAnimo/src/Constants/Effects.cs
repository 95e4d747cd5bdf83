namespace BrivoRo.Animo.Constants
{
    /// <summary>
    /// Effects that spread onto objects; ObjectInfo.CanReceiveEffect says which a kind takes.
    /// </summary>
    public enum Effects
    {
        None = 0,
        Fire = 1,
    }
}
