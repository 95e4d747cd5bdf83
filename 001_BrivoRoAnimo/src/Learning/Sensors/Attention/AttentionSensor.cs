using System;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Learning.Sensors.Attention
{
    /// <summary>
    /// Takes in the perceivable objects within Radius cells of the character, nearest first, one row
    /// each: [1, x, z, height, one-hot kind...], x and z being the offset turned with the character's
    /// facing (z ahead) over Radius, height the level difference over two steps, clamped. Unused rows
    /// stay zero.
    /// </summary>
    public class AttentionSensor : Sensor
    {
        public const int PositionValues = 4;

        public AttentionSensor(int maxNumObjects, int radius)
        {
            Radius = Math.Max(1, radius);
            SensorSpec = SensorSpec.Attention(new AttentionShape(maxNumObjects, PositionValues + ObservedKinds.Count));
        }

        public int Radius { get; }
        public override SensorSpec SensorSpec { get; }

        public void GetAttentionObservations(CharacterObject character, float[,] observations)
        {
            Array.Clear(observations);
            var perceived = character.GetOrGenerateSensorData().PerceivedAttentionObjects;
            perceived.Clear();
            var grid = character.Grid;
            if (grid == null || !character.IsOnGrid) return;

            using var _ = PooledList<(GridObject obj, int distanceSqr, int order)>.Acquire(out var candidates);
            var radiusSqr = Radius * Radius;
            for (var i = 0; i < grid.Objects.Count; i++)
            {
                var obj = grid.Objects[i];
                if (obj == character || !obj.IsOnGrid || !obj.Info.IsPerceivable || GetKindIndex(obj.TypeId) < 0) continue;
                var offset = obj.Cell - character.Cell;
                var distanceSqr = offset.X * offset.X + offset.Z * offset.Z;
                if (distanceSqr <= radiusSqr) candidates.Add((obj, distanceSqr, i));
            }
            candidates.Sort((a, b) => a.distanceSqr != b.distanceSqr ? a.distanceSqr.CompareTo(b.distanceSqr) : a.order.CompareTo(b.order));

            var shape = SensorSpec.AttentionShape;
            for (var row = 0; row < shape.MaxNumObjects && row < candidates.Count; row++)
            {
                var obj = candidates[row].obj;
                perceived.Add(obj);
                var relative = character.Transform.GetRelativePosition(obj.Position);
                observations[row, 0] = 1f;
                observations[row, 1] = relative.X / (float)Radius;
                observations[row, 2] = relative.Z / (float)Radius;
                observations[row, 3] = ClampUnit(relative.Y / 2f);
                observations[row, PositionValues + GetKindIndex(obj.TypeId)] = 1f;
            }
        }
    }
}
