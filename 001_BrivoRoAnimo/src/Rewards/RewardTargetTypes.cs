namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// What a rule's target is. Object and Character are the kinds of options a TargetedReward
    /// offers; the targets made for them are of type Item (an object kind) and Autonimo (a
    /// character: negative id any autonimo, 0 any Animo, positive that Animo).
    /// </summary>
    public enum RewardTargetTypes
    {
        Nothing = 0,
        Anything = 1,
        Object = 2,
        Item = 3,
        Character = 4,
        Autonimo = 5,
        Block = 6,
        State = 7,
        Ground = 8,
        Height = 9,
        Fail = 10,
    }
}
