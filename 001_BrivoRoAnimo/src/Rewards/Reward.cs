using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// One interaction a rule can reward, registered once in its category (RewardRegistry). It
    /// says whether something a character did or underwent in a step counts; each count gives the
    /// rule's amount.
    /// </summary>
    public abstract class Reward
    {
        protected Reward(string categoryId, string rewardId)
        {
            CategoryId = categoryId;
            RewardId = rewardId;
        }

        public string CategoryId { get; }
        public string RewardId { get; }

        public virtual bool HasTarget => false;

        /// <summary>
        /// Whether an intent that ran in the step and that the character's action led to counts.
        /// </summary>
        public virtual bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target) => false;

        /// <summary>
        /// What the step-end evaluation compares against, taken before the step; null when this
        /// reward does not look at the step as a whole (or has nothing to compare this step).
        /// </summary>
        public virtual object CaptureStepStart(CharacterObject character, RewardTarget? target) => null;

        /// <summary>
        /// Whether the step counts, given what CaptureStepStart returned before it.
        /// </summary>
        public virtual bool EvaluateOnStepEnd(CharacterObject character, RewardTarget? target, object stepStart) => false;

        public override string ToString() => $"{CategoryId}.{RewardId}";
    }
}
