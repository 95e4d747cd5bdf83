/*
 * Builds a four-float compass reading for one character each step. GetObservations asks FindTarget
 * for the nearest matching object. It records that object in the character's shared
 * perceived-compass set, dropping the one this compass added last time. It then writes the found
 * flag, the facing-relative unit direction and the closeness into the buffer at the given offset.
 * UpdateCompass may change the target parameters between steps without rebuilding the sensor.
 */
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Vector
{
    /// <summary>
    /// Points towards the nearest object of its chosen kind (and variant, unless the variant is
    /// ignored). TypeIds.CharacterSensor targets other characters, the variant then being a character
    /// id. Writes [found, direction x, direction z, closeness], the direction turned with the
    /// character's facing (z ahead, x to its right) and of unit length, closeness 1 / (1 + distance);
    /// all zero when nothing matches.
    /// </summary>
    public class CompassSensor : VectorSensor
    {
        public const int ObservationLength = 4;

        private readonly int _compassId;
        private TypeIds _typeId;
        private int _variantId;
        private bool _ignoreVariantId;
        /// <summary>
        /// The object this compass added to the perceived set on the previous call, kept so that
        /// exactly it is removed on the next call.
        /// </summary>
        private GridObject _lastTarget;

        public CompassSensor(int compassId, TypeIds typeId, int variantId, bool ignoreVariantId)
        {
            _compassId = compassId;
            UpdateCompass(typeId, variantId, ignoreVariantId);
        }

        public override SensorSpec SensorSpec { get; } = SensorSpec.Vector(ObservationLength);

        public (int compassId, TypeIds typeId, int variantId, bool ignoreVariantId) GetCompassParameters() =>
            (_compassId, _typeId, _variantId, _ignoreVariantId);

        public void UpdateCompass(TypeIds typeId, int variantId, bool ignoreVariantId)
        {
            _typeId = typeId;
            _variantId = variantId;
            _ignoreVariantId = ignoreVariantId;
        }

        private bool IsTarget(CharacterObject character, GridObject obj)
        {
            // The character never targets itself, and objects not on the grid are skipped.
            if (obj == character || !obj.IsOnGrid) return false;
            if (_typeId == TypeIds.CharacterSensor)
                return obj is CharacterObject other && (_ignoreVariantId || _variantId == 0 || other.CharacterId == _variantId);
            return obj.TypeId == _typeId && (_ignoreVariantId || obj.VariantId == _variantId);
        }

        private GridObject FindTarget(CharacterObject character)
        {
            var grid = character.Grid;
            // With no grid, the character off it, or TypeIds.None chosen, there is no target and
            // the reading is all zeros.
            if (grid == null || !character.IsOnGrid || _typeId == TypeIds.None) return null;
            GridObject nearest = null;
            var nearestDistance = float.MaxValue;
            foreach (var obj in grid.Objects)
            {
                if (!IsTarget(character, obj)) continue;
                var distance = character.Cell.DistanceTo(obj.Cell);
                // Strict comparison keeps the first of equally near objects in grid.Objects order.
                if (distance >= nearestDistance) continue;
                nearest = obj;
                nearestDistance = distance;
            }
            return nearest;
        }

        public override void GetObservations(CharacterObject character, float[] observations, int offset)
        {
            var target = FindTarget(character);
            var perceived = character.GetOrGenerateSensorData().PerceivedCompassObjects;
            // The old target is removed before the new one is added, so this compass contributes
            // at most its current target, even when the target changes or disappears.
            if (_lastTarget != null) perceived.Remove(_lastTarget);
            _lastTarget = target;

            // Cleared first so that a step without a target leaves zeros rather than last step's
            // values.
            for (var i = 0; i < ObservationLength; i++) observations[offset + i] = 0f;
            if (target == null) return;
            perceived.Add(target);

            observations[offset] = 1f;
            var relative = character.Direction.GetRelativeVector(target.Cell - character.Cell);
            var distance = relative.Magnitude;
            // A target on the character's own cell has distance 0: the direction stays zero to
            // avoid dividing by zero, and closeness becomes 1.
            if (distance > 0)
            {
                observations[offset + 1] = relative.X / distance;
                observations[offset + 2] = relative.Z / distance;
            }
            // Example: a target 3 cells straight ahead gives [1, 0, 1, 0.25].
            observations[offset + 3] = 1f / (1f + distance);
        }
    }
}
