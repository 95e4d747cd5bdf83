/*
 * Integer two-dimensional cell coordinates on the ground plane, with value equality, arithmetic,
 * distance measures and conversions. ToUnitDirection and the implicit conversions to and from
 * Directions link offsets between cells to the four facing directions. X0Z reaches Vec3Int by
 * putting the cell at height 0. Newtonsoft.Json serialises both coordinates and rebuilds the value
 * through the constructor.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Numerics
{
    /// <summary>
    /// A cell of the grid's ground plane: X runs right and Z runs forward.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public readonly struct Vec2Int : IEquatable<Vec2Int>
    {
        [JsonProperty]
        public int X { get; }

        [JsonProperty]
        public int Z { get; }

        [JsonConstructor]
        public Vec2Int(int x, int z)
        {
            X = x;
            Z = z;
        }

        public static Vec2Int Zero => new Vec2Int(0, 0);
        public static Vec2Int One => new Vec2Int(1, 1);
        public static Vec2Int Forward => new Vec2Int(0, 1);
        public static Vec2Int Back => new Vec2Int(0, -1);
        public static Vec2Int Right => new Vec2Int(1, 0);
        public static Vec2Int Left => new Vec2Int(-1, 0);

        /// <summary>
        /// The four neighbours' offsets, in clockwise order from Forward.
        /// </summary>
        public static IReadOnlyList<Vec2Int> UnitDirections { get; } = new[] { Forward, Right, Back, Left };

        public Vec3Int X0Z => new Vec3Int(X, 0, Z);

        /// <summary>
        /// Steps needed when moving only along axes: (3,-5) gives 8.
        /// </summary>
        public int ManhattanLength => Math.Abs(X) + Math.Abs(Z);

        /// <summary>
        /// Euclidean distance between two cells.
        /// </summary>
        public static float Distance(Vec2Int a, Vec2Int b) => (a - b).Magnitude;

        public float DistanceTo(Vec2Int other) => Distance(this, other);

        /// <summary>
        /// Avoids the square root and stays exact for comparisons: (3,4) against (0,0) gives 25,
        /// where DistanceTo gives 5.
        /// </summary>
        public int DistanceSqrTo(Vec2Int other)
        {
            var delta = this - other;
            return delta.X * delta.X + delta.Z * delta.Z;
        }

        /// <summary>
        /// The sum of squares is computed in int before the root, so it must fit in the int range.
        /// </summary>
        public float Magnitude => MathF.Sqrt(X * X + Z * Z);

        /// <summary>
        /// The unit direction nearest to this offset; the longer axis wins, Z on a tie. Zero stays zero.
        /// For example (3,-5) gives (0,-1).
        /// </summary>
        public Vec2Int ToUnitDirection()
        {
            if (X == 0 && Z == 0) return Zero;
            // Strict > hands ties to Z: (2,2) gives (0,1), and (2,-2) gives (0,-1).
            return Math.Abs(X) > Math.Abs(Z) ? new Vec2Int(Math.Sign(X), 0) : new Vec2Int(0, Math.Sign(Z));
        }

        public static Vec2Int operator +(Vec2Int a, Vec2Int b) => new Vec2Int(a.X + b.X, a.Z + b.Z);
        public static Vec2Int operator -(Vec2Int a, Vec2Int b) => new Vec2Int(a.X - b.X, a.Z - b.Z);
        public static Vec2Int operator -(Vec2Int a) => new Vec2Int(-a.X, -a.Z);
        public static Vec2Int operator *(Vec2Int a, int s) => new Vec2Int(a.X * s, a.Z * s);
        public static Vec2Int operator *(int s, Vec2Int a) => a * s;
        /// <summary>
        /// Integer division truncates towards zero: (-3,5)/2 gives (-1,2).
        /// </summary>
        public static Vec2Int operator /(Vec2Int a, int s) => new Vec2Int(a.X / s, a.Z / s);

        public static bool operator ==(Vec2Int a, Vec2Int b) => a.Equals(b);
        public static bool operator !=(Vec2Int a, Vec2Int b) => !a.Equals(b);

        public static implicit operator Vec2Int((int x, int z) tuple) => new Vec2Int(tuple.x, tuple.z);

        public static explicit operator Vec3Int(Vec2Int v) => v.X0Z;

        /// <summary>
        /// A unit vector becomes its direction and zero becomes NONE; any other vector has no direction.
        /// </summary>
        public static implicit operator Directions(Vec2Int v)
        {
            // Only exact unit vectors convert; (2,0) throws InvalidCastException, so an arbitrary
            // offset needs ToUnitDirection first.
            if (v == Forward) return Directions.Forward;
            if (v == Right) return Directions.Right;
            if (v == Back) return Directions.Back;
            if (v == Left) return Directions.Left;
            if (v == Zero) return Directions.NONE;
            throw new InvalidCastException($"({v}) is not a unit direction");
        }

        /// <summary>
        /// Reverse mapping; any Directions value not listed here throws InvalidCastException.
        /// </summary>
        public static implicit operator Vec2Int(Directions direction) => direction switch
        {
            Directions.Forward => Forward,
            Directions.Right => Right,
            Directions.Back => Back,
            Directions.Left => Left,
            Directions.NONE => Zero,
            _ => throw new InvalidCastException($"{(int)direction} is not a direction")
        };

        public bool Equals(Vec2Int other) => X == other.X && Z == other.Z;

        public override bool Equals(object obj) => obj is Vec2Int other && Equals(other);

        /// <summary>
        /// Agrees with Equals, so cells work as dictionary and set keys.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(X, Z);

        /// <summary>
        /// Prints without brackets, for example "3, -5", which the InvalidCastException message
        /// wraps in parentheses.
        /// </summary>
        public override string ToString() => $"{X}, {Z}";
    }
}
