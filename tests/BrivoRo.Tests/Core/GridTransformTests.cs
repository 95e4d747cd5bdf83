/*
 * Checks that GridTransform's GetRelativePosition and GetAbsolutePosition undo each other for each
 * of the four facings, that facing Right turns coordinates clockwise, that a JSON round trip gives
 * an equal transform, and that a vector of length two is refused; a last test checks how
 * CheckpointId sorts and prints.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Numerics;
using Newtonsoft.Json;
using Xunit;

namespace BrivoRo.Tests.Core
{
    public class GridTransformTests
    {
        [Theory]
        [InlineData(Directions.Forward)]
        [InlineData(Directions.Right)]
        [InlineData(Directions.Back)]
        [InlineData(Directions.Left)]
        public void RelativePositionMapsBackToAbsolute(Directions direction)
        {
            var transform = new GridTransform(new Vec3Int(1, 2, 3), direction);
            var absolute = new Vec3Int(4, 7, -2);

            var relative = transform.GetRelativePosition(absolute);

            // The origin (1, 2, 3) is not zero, so this checks that the offset is undone as well
            // as the rotation.
            Assert.Equal(absolute, transform.GetAbsolutePosition(relative));
            // The cell in front is one step forward in the transform's own frame.
            Assert.Equal(new Vec3Int(0, 0, 1), transform.GetRelativePosition(transform.FrontCell.X0Z.WithY(2)));
            Assert.Equal(transform.Right, transform.GetAbsoluteDirection(Vec2Int.Right));
            Assert.Equal(Vec2Int.Right, transform.GetRelativeDirection(transform.Right));
        }

        [Fact]
        public void FacingRightTurnsClockwise()
        {
            var transform = new GridTransform(Vec3Int.Zero, Directions.Right);

            // Facing Right, the 2 along x becomes relative z, the 3 along z becomes relative x =
            // -3 because the right side points back, and y stays 5.
            Assert.Equal(new Vec3Int(-3, 5, 2), transform.GetRelativePosition(new Vec3Int(2, 5, 3)));
            Assert.Equal(Vec2Int.Back, transform.Right);
        }

        [Fact]
        public void JsonRoundTripKeepsTransform()
        {
            var transform = new GridTransform(new Vec3Int(3, 1, -4), new Vec2Int(-1, 0));

            var json = JsonConvert.SerializeObject(transform);
            var read = JsonConvert.DeserializeObject<GridTransform>(json);

            Assert.Equal(transform, read);
            // The facing was given as the vector (-1, 0), so this checks that it reads back as
            // Left.
            Assert.Equal(Directions.Left, read.Direction);
        }

        [Fact]
        public void NonUnitVectorHasNoDirection()
        {
            Assert.Equal(Directions.NONE, (Directions)Vec2Int.Zero);
            // A zero vector casts quietly to NONE, but a length-two vector makes the constructor
            // throw.
            Assert.Throws<System.InvalidCastException>(() => new GridTransform(Vec3Int.Zero, new Vec2Int(2, 0)));
        }

        [Fact]
        public void CheckpointIdsOrderByAgentThenTime()
        {
            var ids = new[] { new CheckpointId(2, 5), new CheckpointId(1, 900), new CheckpointId(2, 1), new CheckpointId(1, 3) };

            // The first number orders first; the second orders only within an equal first number,
            // so (1, 900) still comes before (2, 1).
            System.Array.Sort(ids);

            Assert.Equal(new[] { new CheckpointId(1, 3), new CheckpointId(1, 900), new CheckpointId(2, 1), new CheckpointId(2, 5) }, ids);
            Assert.Equal("7_1500", new CheckpointId(7, 1500).ToString());
        }
    }
}
