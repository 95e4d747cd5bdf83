/*
 * Grants the reward when the character's intent is a MakeBlockIntent whose DidSucceed is true; the
 * target is ignored.
 */
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;

namespace BrivoRo.Animo.Objects.BlockMaker
{
    public class MakeBlockReward : Reward
    {
        public MakeBlockReward(string categoryId, string rewardId) : base(categoryId, rewardId)
        {
        }

        public override bool EvaluateOnIntentExecute(CharacterObject character, Intents.Intent intentCausedByCharacter, RewardTarget? target)
        {
            var makeBlockIntent = intentCausedByCharacter as MakeBlockIntent;
            // The as-cast yields null for any other intent type or a null intent.
            return makeBlockIntent != null && makeBlockIntent.DidSucceed;
        }
    }
}
