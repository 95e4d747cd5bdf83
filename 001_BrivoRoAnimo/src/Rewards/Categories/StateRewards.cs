using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Rewards.Categories
{
    /// <summary>
    /// Rewards for what a character comes to be: Become counts the step in which the character
    /// enters the target state (it was not in it when the step began, and is when it ends).
    /// </summary>
    public class StateRewards : RewardCategory
    {
        public const string Id = "State";

        public static readonly BecomeStateReward Become = new BecomeStateReward(Id, "Become");

        public StateRewards() : base(Id, null, Become) { }
    }

    public class BecomeStateReward : TargetedReward
    {
        public BecomeStateReward(string categoryId, string rewardId) : base(categoryId, rewardId, RewardTargetTypes.State) { }

        public override object CaptureStepStart(CharacterObject character, RewardTarget? target) =>
            target is { Type: RewardTargetTypes.State } t ? character.IsInState(t.StateTarget) : null;

        public override bool EvaluateOnStepEnd(CharacterObject character, RewardTarget? target, object stepStart) =>
            stepStart is false && target is { } t && character.IsInState(t.StateTarget);
    }
}
