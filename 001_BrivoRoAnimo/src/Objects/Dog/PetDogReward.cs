/*
 * Grants the reward when a character's executed intent is a dog-petting intent that succeeded.
 */
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Objects.Dog
{
	public class PetDogReward : Reward
	{
		public PetDogReward(string categoryId, string rewardId) : base(categoryId, rewardId)
		{ }
		
		public override bool EvaluateOnIntentExecute(CharacterObject character, Intent intentCausedByCharacter, RewardTarget? target)
		{
			PetDogIntent petDogIntent = intentCausedByCharacter as PetDogIntent;
			// Neither the character nor the target is checked, and a null or other intent gives
			// false.
			return petDogIntent != null && petDogIntent.DidSucceed;
		}
	}
}
