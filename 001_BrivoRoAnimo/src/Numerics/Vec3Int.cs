/*
 * Integer three-dimensional grid positions, with Y as height, offering value equality, arithmetic,
 * Euclidean distance and reduction to an axis direction. XZ drops the height to reach the Vec2Int
 * cell, and WithY moves a position to another height in the same cell. Newtonsoft.Json serialises
 * all three coordinates and rebuilds the value through the constructor.
 */
using System;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Numerics
{
    /// <summary>
    /// A position in the grid: X right, Y up (block heights), Z forward.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public readonly struct Vec3Int : IEquatable<Vec3Int>
    {
        [JsonProperty]
        public int X { get; }

        [JsonProperty]
        public int Y { get; }

        [JsonProperty]
        public int Z { get; }

        [JsonConstructor]
        public Vec3Int(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vec3Int Zero => new Vec3Int(0, 0, 0);
        public static Vec3Int One => new Vec3Int(1, 1, 1);
        public static Vec3Int Up => new Vec3Int(0, 1, 0);
        public static Vec3Int Down => new Vec3Int(0, -1, 0);
        public static Vec3Int Forward => new Vec3Int(0, 0, 1);
        public static Vec3Int Back => new Vec3Int(0, 0, -1);
        public static Vec3Int Right => new Vec3Int(1, 0, 0);
        public static Vec3Int Left => new Vec3Int(-1, 0, 0);

        /// <summary>
        /// Together with Vec2Int.X0Z this round-trips a cell, but any height other than 0 is lost.
        /// </summary>
        public Vec2Int XZ => new Vec2Int(X, Z);

        public Vec3Int WithY(int y) => new Vec3Int(X, y, Z);

        /// <summary>
        /// The sum of squares is an int, so it must fit in the int range before the root is taken.
        /// </summary>
        public float Magnitude => MathF.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>
        /// Euclidean distance between two positions.
        /// </summary>
        public static float Distance(Vec3Int a, Vec3Int b) => (a - b).Magnitude;

        public float DistanceTo(Vec3Int other) => Distance(this, other);

        /// <summary>
        /// The unit axis vector nearest to this offset; the longest axis wins, in the order Y, X, Z on a tie.
        /// Zero stays zero.
        /// </summary>
        public Vec3Int ToUnitDirection()
        {
            int ax = Math.Abs(X), ay = Math.Abs(Y), az = Math.Abs(Z);
            if (ax == 0 && ay == 0 && az == 0) return Zero;
            // Y is tested first with >=, so vertical wins any tie with either other axis: (1,2,2)
            // gives (0,1,0).
            if (ay >= ax && ay >= az) return new Vec3Int(0, Math.Sign(Y), 0);
            return ax > az ? new Vec3Int(Math.Sign(X), 0, 0) : new Vec3Int(0, 0, Math.Sign(Z));
        }

        public static Vec3Int operator +(Vec3Int a, Vec3Int b) => new Vec3Int(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vec3Int operator -(Vec3Int a, Vec3Int b) => new Vec3Int(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vec3Int operator -(Vec3Int a) => new Vec3Int(-a.X, -a.Y, -a.Z);
        public static Vec3Int operator *(Vec3Int a, int s) => new Vec3Int(a.X * s, a.Y * s, a.Z * s);
        public static Vec3Int operator *(int s, Vec3Int a) => a * s;

        public static bool operator ==(Vec3Int a, Vec3Int b) => a.Equals(b);
        public static bool operator !=(Vec3Int a, Vec3Int b) => !a.Equals(b);

        /// <summary>
        /// Lets a tuple such as (1, 0, 2) stand wherever a Vec3Int is expected.
        /// </summary>
        public static implicit operator Vec3Int((int x, int y, int z) tuple) => new Vec3Int(tuple.x, tuple.y, tuple.z);

        public bool Equals(Vec3Int other) => X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object obj) => obj is Vec3Int other && Equals(other);

        /// <summary>
        /// Consistent with Equals, so positions work as dictionary and set keys.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

        public override string ToString() => $"{X}, {Y}, {Z}";
    }
}
