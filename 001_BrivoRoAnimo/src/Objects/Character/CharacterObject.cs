using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Intents;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Objects.Character
{
    /// <summary>
    /// An Animo on the grid, known by its character id; its variant is its husk. Partial: its
    /// actions, states and sensing live with the simulation step.
    /// </summary>
    public partial class CharacterObject : Actor
    {
        public CharacterObject() { }

        public CharacterObject(int characterId, int variantId)
        {
            CharacterId = characterId;
            VariantId = variantId;
        }

        [JsonProperty]
        public int CharacterId { get; private set; }
    }

    public record CharacterInfo : ObjectInfo
    {
        public override TypeIds TypeId => TypeIds.Character;
        public override Type Type => typeof(CharacterObject);
        public override TypeIds[] CreatesObjects => Array.Empty<TypeIds>();
        public override TypeIds[] TransformsInto => Array.Empty<TypeIds>();
        public override ObjectGroup ObjectGroup => ObjectGroup.Actors;

        /// <summary>
        /// Two characters never share a cell.
        /// </summary>
        public override bool IsOccupier => true;
        public override bool IsUsableOnGrid => false;
        public override bool IsDestructible => false;
        public override int MaximumBurnAmount => 0;

        /// <summary>
        /// A character in deep water is helpless, not destroyed.
        /// </summary>
        public override bool IsDestroyedInDeepWater => false;
        public override bool IsDestroyedInShallowWater => false;
        public override float UsePriority => 0;
        public override bool CanReceiveEffect(Effects effect) => false;
        public override GridObject CreateObject() => new CharacterObject();

        /// <summary>
        /// A character beats any other kind to a cell or an item; between characters the winner
        /// is picked at random.
        /// </summary>
        public override List<(float weight, IntentConflictResolver resolver)> RegisterConflictResolvers() => new()
        {
            (2f, new PreferSourceConflictResolver<CharacterObject>()),
            (1f, new RandomConflictResolver()),
        };
    }
}
