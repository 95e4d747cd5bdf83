using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Objects.Dog
{
    /// <summary>
    /// A character pets the dog it faces (the Source); the dog's kind decides whether it lets
    /// itself be petted (ExecuteKindIntent).
    /// </summary>
    public class PetDogIntent : KindIntent
    {
        public PetDogIntent(GridObject dog, CharacterObject petter) : base(dog, null, petter) => Petter = petter;

        public CharacterObject Petter { get; }

        public override GridObject ClaimedObject => Source;
    }
}
