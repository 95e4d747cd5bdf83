namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// How much a rule gives each time it applies; the value is the signed number of points
    /// (RewardFunction.Scale). Zero (AvoidNone) means no amount was chosen yet.
    /// </summary>
    public enum RewardAmounts
    {
        Zero = 0,
        AvoidNone = Zero,
        Minus100 = -100,
        Minus10 = -10,
        Minus1 = -1,
        Plus1 = 1,
        Plus10 = 10,
        Large = Plus10,
        Plus100 = 100,
        Huge = Plus100,
    }
}
