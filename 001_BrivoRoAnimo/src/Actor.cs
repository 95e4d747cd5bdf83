using System.Collections.Generic;
using BrivoRo.Animo.Objects.Character;
using Newtonsoft.Json;

namespace BrivoRo.Animo
{
    /// <summary>
    /// An object that acts on its own and steps onto other objects (characters, dogs, snowpals). It
    /// can hold one HoldableObject, which is saved with it.
    /// </summary>
    public abstract partial class Actor : GridObject
    {
        private HoldableObject _heldObject;

        [JsonProperty]
        public HoldableObject HeldObject
        {
            get => _heldObject;
            private set
            {
                _heldObject = value;
                if (value != null) value.Holder = this;
            }
        }

        /// <summary>
        /// Takes the object into this actor's hands: off its cell and into this actor's grid. Fails
        /// when the actor already holds something or the object is held, destroyed or transformed.
        /// </summary>
        public bool TryHoldImmediate(HoldableObject obj)
        {
            if (obj == null || _heldObject != null || obj.IsBeingHeld || obj.WasDestroyedOrTransformed || WasDestroyedOrTransformed)
                return false;

            obj.Grid?.RemoveFromGridImmediate(obj);
            HeldObject = obj;
            Grid?.Register(obj);
            return true;
        }

        /// <summary>
        /// Lets go of the held object; it leaves the grid and can then be placed with
        /// VoxelGrid.PlaceOnImmediate.
        /// </summary>
        public HoldableObject ReleaseHeldObjectImmediate()
        {
            var obj = _heldObject;
            if (obj == null) return null;
            _heldObject = null;
            obj.Holder = null;
            obj.SetTransform(Transform);
            obj.Grid?.Unregister(obj);
            return obj;
        }

        /// <summary>
        /// The character on the grid nearest to this actor within range (Manhattan distance); the
        /// first found wins a tie.
        /// </summary>
        protected CharacterObject FindNearestCharacter(int range)
        {
            CharacterObject nearest = null;
            foreach (var character in Grid.Characters)
            {
                var distance = (character.Cell - Cell).ManhattanLength;
                if (character.IsOnGrid && distance <= range && (nearest == null || distance < (nearest.Cell - Cell).ManhattanLength))
                    nearest = character;
            }
            return nearest;
        }

        protected override void GetSubObjects(List<GridObject> subObjects)
        {
            if (_heldObject != null) subObjects.Add(_heldObject);
        }
    }
}
