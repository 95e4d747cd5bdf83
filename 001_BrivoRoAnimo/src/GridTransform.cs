/*
 * Defines an immutable grid pose: a 3D integer position plus one of four horizontal facings,
 * serialized through Newtonsoft.Json. Derived properties turn the facing into forward, back, right
 * and left vectors and into the neighbouring cells around the position's XZ cell. These vectors
 * drive conversions of positions and directions between world space and the transform's local
 * frame, where local Z is forward, X is right and Y stays vertical.
 */
using System;
using BrivoRo.Animo.Numerics;
using Newtonsoft.Json;

namespace BrivoRo.Animo
{
	/// <summary>
	/// With opt-in serialization, only Position and Direction are written; the derived vectors are
	/// recomputed after loading.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
    public readonly struct GridTransform : IEquatable<GridTransform>
    {
        [JsonProperty]
        public Vec3Int Position { get; }

        [JsonProperty]
        public Directions Direction { get; }

        public GridTransform(Vec3Int position, Vec2Int direction)
        {
            Position = position;
            Direction = direction;
        }

        /// <summary>
        /// Marked so the deserializer builds the struct through this overload.
        /// </summary>
        [JsonConstructor]
        public GridTransform(Vec3Int position, Directions direction)
        {
            Position = position;
            Direction = direction;
        }

        /// <summary>
        /// Without a given facing, the transform faces Forward.
        /// </summary>
        public GridTransform(Vec3Int position)
        {
            Position = position;
            Direction = Directions.Forward;
        }

        public Vec2Int Cell => Position.XZ;
        public Vec2Int Forward => Direction;
        public Vec2Int Back => - Forward;
        /// <summary>
        /// Rotates Forward a quarter turn: a Forward of (X 0, Z 1) gives (1, 0), and (1, 0) gives
        /// (0, -1).
        /// </summary>
        public Vec2Int Right => new Vec2Int(Forward.Z, -Forward.X);
        public Vec2Int Left => - Right;

        public Vec2Int FrontCell => Cell + Forward;
        public Vec2Int BackCell => Cell + Back;
        public Vec2Int RightCell => Cell + Right;
        public Vec2Int LeftCell => Cell + Left;

        public GridTransform WithPosition(Vec3Int position) => new GridTransform(position, Direction);
        public GridTransform WithDirection(Vec2Int direction) => new GridTransform(Position, direction);

        /// <summary>
        /// Subtracts Position, then rotates the XZ part into the local frame by the facing; height
        /// passes through unchanged. Facing Right, a displacement of (2, 0, 3) becomes (-3, 0, 2).
        /// </summary>
        public Vec3Int GetRelativePosition(Vec3Int absolutePosition)
        {
            var absoluteDisplacement = absolutePosition - Position;

            // relative axis of a 2D grid transform are Vec3Int.Forward and Vec3Int.Right
            return Direction switch
            {
                Directions.Forward => 
                    // relative axis == absolute axis
                    absoluteDisplacement,
                
                Directions.Back => 
                    // relative axis == - absolute axis
                    new Vec3Int(-absoluteDisplacement.X, absoluteDisplacement.Y, -absoluteDisplacement.Z),
                
                Directions.Right =>
                    // relative axis == X => -Z, Z => X
                    new Vec3Int(-absoluteDisplacement.Z, absoluteDisplacement.Y, absoluteDisplacement.X),
                
                Directions.Left => 
                    // relative axis == X => Z, Z => -X
                    new Vec3Int(absoluteDisplacement.Z, absoluteDisplacement.Y, -absoluteDisplacement.X),
                
                _ => throw new InvalidOperationException()
            };
        }
        
        /// <summary>
        /// Converts a position relative to this transform (in local grid coordinates) to a position in absolute world space.
        /// </summary>
        public Vec3Int GetAbsolutePosition(Vec3Int relativePosition) => 
            Position 
            + Forward.X0Z * relativePosition.Z 
            + Right.X0Z * relativePosition.X 
            + Vec3Int.Up * relativePosition.Y;

        /// <summary>
        /// Converts through the facing's own helpers, so the rotation rules live with Directions.
        /// </summary>
        public Vec2Int GetRelativeDirection(Vec2Int absoluteDirection) => this.Direction.GetRelativeVector(absoluteDirection);
        
        public Vec2Int GetAbsoluteDirection(Vec2Int relativeDirection) => Direction.GetAbsoluteDirection(relativeDirection);

        public static bool operator ==(GridTransform left, GridTransform right) => left.Equals(right);
        public static bool operator !=(GridTransform left, GridTransform right) => !left.Equals(right);

        public bool Equals(GridTransform other) => Position.Equals(other.Position) && Direction.Equals(other.Direction);
        
        public override bool Equals(object obj) => obj is GridTransform other && Equals(other);

        public override int GetHashCode()
        {
            // The 397 multiplier mixes the position hash before the XOR; unchecked lets the
            // multiply wrap instead of throwing.
            unchecked
            {
                return (Position.GetHashCode() * 397) ^ Direction.GetHashCode();
                
            }
        }

        /// <summary>
        /// The side is relative to this transform, so Left returns the cell to its own left, not
        /// the world's; values other than the four throw.
        /// </summary>
        public Vec2Int GetCellAt(Directions direction) => direction switch
        {
            Directions.Forward => FrontCell,
            Directions.Back => BackCell,
            Directions.Left => LeftCell,
            Directions.Right => RightCell,
            _ => throw new InvalidOperationException()
        };

        /// <summary>
        /// Like GetCellAt, but returns the turned unit vector without adding the cell.
        /// </summary>
        public Vec2Int GetDirectionVector(Directions direction) => direction switch
        {
            Directions.Forward => Forward,
            Directions.Back => Back,
            Directions.Left => Left,
            Directions.Right => Right,
            _ => throw new InvalidOperationException()
        };

        public override string ToString()
        {
            return $"Pos: ({Position}), Dir: ({Direction})";
        }
    }
}
