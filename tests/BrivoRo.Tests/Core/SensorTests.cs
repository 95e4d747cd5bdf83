using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Learning.Sensors;
using BrivoRo.Animo.Learning.Sensors.Attention;
using BrivoRo.Animo.Learning.Sensors.Grid;
using BrivoRo.Animo.Learning.Sensors.Vector;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Obstacle;
using Xunit;

namespace BrivoRo.Tests.Core
{
    public class SensorTests
    {
        /// <summary>
        /// A 9 by 9 grid with a character at (4,4) facing Right, a crystal in front of it, a wall two
        /// cells to its left, a hole behind it and a far crystal at (4,0).
        /// </summary>
        private static (CharacterObject character, CrystalObject front, ObstacleObject wall, CrystalObject far) MakeScene()
        {
            var grid = VoxelGrid.CreateFlat((9, 9), 1);
            var character = new CharacterObject(7, 0);
            Assert.True(grid.PlaceOnImmediate(character, new GridTransform(new Vec3Int(4, 1, 4), Directions.Right)));
            var front = grid.PlaceOnImmediate<CrystalObject>(character.Transform.FrontCell);
            var wall = grid.PlaceOnImmediate<ObstacleObject>(character.Transform.LeftCell + character.Transform.Left);
            var far = grid.PlaceOnImmediate<CrystalObject>((4, 0));
            grid.TrySetFloorHeightImmediateAt(character.Transform.BackCell, null);
            return (character, front, wall, far);
        }

        [Fact]
        public void GridSensorsSeeCellsTurnedWithTheCharacter()
        {
            var (character, _, _, _) = MakeScene();
            var sensor = new GridSensor(5, 5);
            var shape = sensor.SensorSpec.GridShape;
            Assert.Equal(SensorTypes.Visual, sensor.SensorSpec.SensorType);
            var observations = new float[shape.XLength, shape.ZLength, shape.ChannelsLength];

            sensor.GetGridObservations(character, observations);

            var crystal = GridSensor.GetObjectChannel(TypeIds.Crystal);
            Assert.Equal(1f, observations[2, 3, crystal]);
            Assert.Equal(1f, observations[0, 2, GridSensor.GetObjectChannel(TypeIds.Wall)]);
            Assert.Equal(1f, observations[2, 1, GridSensor.VoidChannel]);
            Assert.Equal(0f, observations[2, 2, GridSensor.GetObjectChannel(TypeIds.Character)]);
            Assert.Single(Enumerable.Range(0, 25), i => observations[i / 5, i % 5, crystal] == 1f);

            var flattened = new FlattenedGridSensor(5, 5);
            var vector = new float[flattened.Length + 3];
            flattened.GetObservations(character, vector, 3);
            Assert.Equal(shape.XLength * shape.ZLength * shape.ChannelsLength, flattened.Length);
            Assert.Equal(1f, vector[3 + (2 * 5 + 3) * shape.ChannelsLength + crystal]);
            Assert.Equal(observations.Cast<float>(), vector.Skip(3));
        }

        [Fact]
        public void AttentionTakesInNearbyObjectsNearestFirst()
        {
            var (character, front, wall, _) = MakeScene();
            var sensor = new AttentionSensor(3, 3);
            var shape = sensor.SensorSpec.AttentionShape;
            var observations = new float[shape.MaxNumObjects, shape.NumValuesPerObject];

            sensor.GetAttentionObservations(character, observations);

            Assert.Equal(new GridObject[] { front, wall }, character.GetOrGenerateSensorData().PerceivedAttentionObjects);
            Assert.Equal(new[] { 1f, 0f, 1f / 3, 0f }, Enumerable.Range(0, 4).Select(i => observations[0, i]));
            Assert.Equal(1f, observations[0, AttentionSensor.PositionValues + Sensor.GetKindIndex(TypeIds.Crystal)]);
            Assert.Equal(-2f / 3, observations[1, 1]);
            Assert.Equal(1f, observations[1, AttentionSensor.PositionValues + Sensor.GetKindIndex(TypeIds.Obstacle)]);
            Assert.All(Enumerable.Range(0, shape.NumValuesPerObject), i => Assert.Equal(0f, observations[2, i]));
        }

        [Fact]
        public void CompassPointsToTheNearestTargetOfItsChoice()
        {
            var (character, front, _, _) = MakeScene();
            var other = new CharacterObject(9, 0);
            character.Grid.PlaceOnImmediate(other, new Vec2Int(4, 8));
            var compass = new CompassSensor(1, TypeIds.Crystal, 0, true);
            var observations = new float[compass.Length];

            compass.GetObservations(character, observations, 0);
            Assert.Equal(new[] { 1f, 0f, 1f, 0.5f }, observations);

            compass.UpdateCompass(TypeIds.CharacterSensor, 9, false);
            compass.GetObservations(character, observations, 0);
            Assert.Equal(new[] { 1f, -1f, 0f, 0.2f }, observations);
            Assert.Equal(new GridObject[] { other }, character.GetOrGenerateSensorData().PerceivedCompassObjects);
            Assert.Equal((1, TypeIds.CharacterSensor, 9, false), compass.GetCompassParameters());

            compass.UpdateCompass(TypeIds.CharacterSensor, 3, false);
            compass.GetObservations(character, observations, 0);
            Assert.Equal(new float[4], observations);
            Assert.Empty(character.GetOrGenerateSensorData().PerceivedCompassObjects);
        }
    }
}
