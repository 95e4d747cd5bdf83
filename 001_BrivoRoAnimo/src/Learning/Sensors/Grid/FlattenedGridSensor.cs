using BrivoRo.Animo.Learning.Sensors.Vector;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    /// <summary>
    /// A grid sensor written as one vector, index (x * ZLength + z) * ChannelsLength + channel, for
    /// models that take no grid input.
    /// </summary>
    public class FlattenedGridSensor : VectorSensor
    {
        private float[,,] _buffer;

        public FlattenedGridSensor(int xLength, int zLength)
        {
            GridSensor = new GridSensor(xLength, zLength);
            SensorSpec = SensorSpec.Vector(GridSensor.GridShape.Size);
        }

        public GridSensor GridSensor { get; }
        public override SensorSpec SensorSpec { get; }

        public override void GetObservations(CharacterObject character, float[] observations, int offset)
        {
            var shape = GridSensor.GridShape;
            _buffer ??= new float[shape.XLength, shape.ZLength, shape.ChannelsLength];
            GridSensor.GetGridObservations(character, _buffer);
            var index = offset;
            foreach (var value in _buffer) observations[index++] = value;
        }
    }
}
