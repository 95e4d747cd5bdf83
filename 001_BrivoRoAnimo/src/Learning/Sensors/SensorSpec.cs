/*
 * Describes the shape of what a sensor writes into its observation buffer. SensorSpec is built
 * only through its three factories. Each factory sets its own shape and leaves the other two at
 * their zero defaults, so readers must branch on SensorType before using a shape.
 */
namespace BrivoRo.Animo.Learning.Sensors
{
    public readonly struct AttentionShape
    {
        public int MaxNumObjects { get; }
        public int NumValuesPerObject { get; }

        public AttentionShape(int maxNumObjects, int numValuesPerObject)
        {
            MaxNumObjects = maxNumObjects;
            NumValuesPerObject = numValuesPerObject;
        }
    }

    public readonly struct GridShape
    {
        public int XLength { get; }
        public int ZLength { get; }
        public int ChannelsLength { get; }

        public GridShape(int xLength, int zLength, int channelsLength)
        {
            XLength = xLength;
            ZLength = zLength;
            ChannelsLength = channelsLength;
        }

        /// <summary>
        /// Number of floats the grid fills; for example, 5 by 5 cells with 3 channels gives 75.
        /// </summary>
        public int Size => XLength * ZLength * ChannelsLength;
    }

    /// <summary>
    /// What a sensor writes: SensorType tells which of VectorLength, GridShape or AttentionShape applies.
    /// </summary>
    public readonly struct SensorSpec
    {
        public SensorTypes SensorType { get; }
        public int VectorLength { get; }
        public GridShape GridShape { get; }
        public AttentionShape AttentionShape { get; }

        private SensorSpec(SensorTypes sensorType, int vectorLength, GridShape gridShape, AttentionShape attentionShape)
        {
            SensorType = sensorType;
            VectorLength = vectorLength;
            GridShape = gridShape;
            AttentionShape = attentionShape;
        }

        /// <summary>
        /// VectorLength stays 0 for Visual and Attention specs, so it is no measure of their size.
        /// </summary>
        public static SensorSpec Vector(int length) => new SensorSpec(SensorTypes.Vector, length, default, default);

        public static SensorSpec Visual(GridShape shape) => new SensorSpec(SensorTypes.Visual, 0, shape, default);

        public static SensorSpec Attention(AttentionShape shape) => new SensorSpec(SensorTypes.Attention, 0, default, shape);
    }
}
