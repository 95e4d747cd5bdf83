using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Serialization;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Rewards
{
    /// <summary>
    /// The target of a rule: its type and a number whose meaning follows the type (the object
    /// kind, the character id, the state, the ground material, the height).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public readonly record struct RewardTarget(
        [property: JsonProperty, JsonConverter(typeof(EnumNameConverter))] RewardTargetTypes Type,
        [property: JsonProperty] int Id)
    {
        public TypeIds ObjectTypeTarget => (TypeIds)Id;
        public int CharacterTarget => Id;
        public CharacterObject.States StateTarget => (CharacterObject.States)Id;

        public static RewardTarget Anything() => new RewardTarget(RewardTargetTypes.Anything, 0);
        public static RewardTarget Nothing() => new RewardTarget(RewardTargetTypes.Nothing, 0);
        public static RewardTarget ObjectType(TypeIds typeId) => new RewardTarget(RewardTargetTypes.Item, (int)typeId);
        public static RewardTarget Ground(GroundMaterials material) => new RewardTarget(RewardTargetTypes.Ground, (int)material);
        public static RewardTarget Autonimo() => new RewardTarget(RewardTargetTypes.Autonimo, -1);
        public static RewardTarget AnyCharacter() => new RewardTarget(RewardTargetTypes.Autonimo, 0);
        public static RewardTarget Character(int characterId) => new RewardTarget(RewardTargetTypes.Autonimo, characterId);
        public static RewardTarget State(CharacterObject.States state) => new RewardTarget(RewardTargetTypes.State, (int)state);
        public static RewardTarget Block() => new RewardTarget(RewardTargetTypes.Block, 0);
        public static RewardTarget Height(int height) => new RewardTarget(RewardTargetTypes.Height, height);
        public static RewardTarget Fail() => new RewardTarget(RewardTargetTypes.Fail, 0);

        /// <summary>
        /// Whether an object that an interaction of <paramref name="user"/> involved (null for none)
        /// is this target. Autonimo targets never match the user itself.
        /// </summary>
        public bool Matches(GridObject obj, CharacterObject user) => Type switch
        {
            RewardTargetTypes.Anything => obj != null,
            RewardTargetTypes.Nothing => obj == null,
            RewardTargetTypes.Item => obj != null && obj.TypeId == ObjectTypeTarget,
            RewardTargetTypes.Autonimo => obj is CharacterObject character && character != user && CharacterTarget switch
            {
                < 0 => character.CharacterId < 0,
                0 => character.CharacterId > 0,
                _ => character.CharacterId == CharacterTarget,
            },
            _ => false,
        };
    }
}
