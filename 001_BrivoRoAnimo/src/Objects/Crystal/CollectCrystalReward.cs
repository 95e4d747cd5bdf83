using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Objects.Character;

using BrivoRo.Animo.Intents;

namespace BrivoRo.Animo.Objects.Crystal
{
	public class CollectCrystalReward : Reward
	{
		public CollectCrystalReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{ }
		
		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
		{
			CollectCrystalIntent collectCrystalIntent = intentCausedByCharacter as CollectCrystalIntent;
			// Only the character that is the collector gets the reward; a null intent or other
			// intent type yields false.
			return collectCrystalIntent != null && collectCrystalIntent.Collector == character;
		}
	}
}
