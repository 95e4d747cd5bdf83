using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Serialization;
using BrivoRo.Animo.Tools;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Data
{
    /// <summary>
    /// When a training episode of a level ends: after StepLimit steps (none: it runs on), when a
    /// required kind of object is gone from the grid, or, if NeedsCharacters, when no character is
    /// left on it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EndConditions
    {
        [JsonProperty]
        public int? StepLimit { get; set; }

        [JsonProperty]
        public bool NeedsCharacters { get; set; } = true;

        /// <summary>
        /// An interface, so that its enumerator is a reference that a using declaration can step.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(EnumNameConverter))]
        public ISet<TypeIds> RequiredObjects { get; set; } = new HashSet<TypeIds>();

        public bool IsMet(VoxelGrid grid, int stepCount)
        {
            if (StepLimit is { } limit && stepCount >= limit) return true;
            if (grid == null) return false;
            if (NeedsCharacters && !HasCharacterOnGrid(grid)) return true;
            foreach (var typeId in RequiredObjects)
                if (!HasObjectOnGrid(grid, typeId))
                    return true;
            return false;
        }

        /// <summary>
        /// Against the level's saved grid: a step limit below 1 becomes none, and a required kind that
        /// the grid does not hold is dropped, since the episode would end at once.
        /// </summary>
        public void Validate(VoxelGrid grid)
        {
            if (StepLimit < 1) StepLimit = null;
            RequiredObjects ??= new HashSet<TypeIds>();
            if (grid == null) return;
            using var required = RequiredObjects.GetPooledCopy();
            foreach (var typeId in required.List)
                if (!HasObjectOnGrid(grid, typeId))
                    RequiredObjects.Remove(typeId);
        }

        private static bool HasCharacterOnGrid(VoxelGrid grid)
        {
            foreach (var character in grid.Characters)
                if (character.IsOnGrid)
                    return true;
            return false;
        }

        private static bool HasObjectOnGrid(VoxelGrid grid, TypeIds typeId) =>
            grid.FindObject(it => it.TypeId == typeId && !it.WasDestroyedOrTransformed) != null;
    }
}
