using System;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;

namespace BrivoRo.Animo.Learning.Sensors.Grid
{
    /// <summary>
    /// Sees the cells around the character, turned with its facing: index (XLength / 2, ZLength / 2) is
    /// its own cell and higher z lies ahead of it. Each cell has the ground channels below, then one
    /// channel per observed object kind that is 1 where such an object stands.
    /// </summary>
    public class GridSensor : Sensor
    {
        public const int VoidChannel = 0;
        public const int WaterChannel = 1;
        public const int DeepWaterChannel = 2;
        public const int LavaChannel = 3;

        /// <summary>
        /// The cell's floor height less the character's, clamped to two steps and scaled to -1..1.
        /// </summary>
        public const int HeightChannel = 4;
        public const int FirstObjectChannel = 5;

        public static int ChannelCount => FirstObjectChannel + ObservedKinds.Count;

        public static int GetObjectChannel(TypeIds typeId) =>
            GetKindIndex(typeId) is var index and >= 0 ? FirstObjectChannel + index : -1;

        public GridSensor(int xLength, int zLength)
        {
            GridShape = new GridShape(xLength, zLength, ChannelCount);
            SensorSpec = SensorSpec.Visual(GridShape);
        }

        public GridShape GridShape { get; }
        public override SensorSpec SensorSpec { get; }

        /// <summary>
        /// The grid cell seen at index (x, z).
        /// </summary>
        private Vec2Int GetCell(CharacterObject character, int x, int z) =>
            character.Transform.GetAbsolutePosition(new Vec3Int(x - GridShape.XLength / 2, 0, z - GridShape.ZLength / 2)).XZ;

        /// <summary>
        /// Fills observations[x, z, channel]; all zero when the character is on no grid.
        /// </summary>
        public void GetGridObservations(CharacterObject character, float[,,] observations)
        {
            Array.Clear(observations);
            var grid = character.Grid;
            if (grid == null || !character.IsOnGrid) return;
            var ownHeight = character.Position.Y;

            for (var x = 0; x < GridShape.XLength; x++)
            {
                for (var z = 0; z < GridShape.ZLength; z++)
                {
                    var cell = GetCell(character, x, z);
                    var floor = grid.GetFloorHeight(cell);
                    if (floor == null)
                    {
                        observations[x, z, VoidChannel] = 1f;
                        continue;
                    }

                    var groundChannel = grid.GetGroundMaterialAt(cell) switch
                    {
                        GroundMaterials.Water => WaterChannel,
                        GroundMaterials.DeepWater => DeepWaterChannel,
                        GroundMaterials.Lava => LavaChannel,
                        _ => -1,
                    };
                    if (groundChannel >= 0) observations[x, z, groundChannel] = 1f;
                    observations[x, z, HeightChannel] = ClampUnit((floor.Value - ownHeight) / 2f);

                    foreach (var obj in grid.GetObjectsAt(cell))
                    {
                        if (obj == character || !obj.Info.IsPerceivable) continue;
                        var channel = GetObjectChannel(obj.TypeId);
                        if (channel >= 0) observations[x, z, channel] = 1f;
                    }
                }
            }
        }
    }
}
