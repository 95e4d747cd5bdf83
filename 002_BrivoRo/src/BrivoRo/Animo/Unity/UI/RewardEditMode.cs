namespace BrivoRo.Animo.Unity.UI
{
    /// <summary>
    /// Locked is another name for Lock: the training panel sets Lock, the reward buttons read it as Locked.
    /// </summary>
    public enum RewardEditMode
    {
        None,
        Edit,
        Lock,
        Locked = Lock
    }
}
