using BrivoRo.Animo.Numerics;
using UnityEngine;

/// <summary>
/// Conversions between the engine's vectors and the grid's: the axes are the same (X right, Y up, Z forward).
/// </summary>
public static class GridVectorExtensions
{
    public static Vec3Int ToAnimo(this Vector3Int v) => new Vec3Int(v.x, v.y, v.z);

    /// <summary>
    /// Rounds each component to the nearest cell.
    /// </summary>
    public static Vec3Int ToAnimo(this Vector3 v) => v.RoundToInt().ToAnimo();

    public static Vector3Int ToUnity(this Vec3Int v) => new Vector3Int(v.X, v.Y, v.Z);

    public static Vector3Int RoundToInt(this Vector3 v) => Vector3Int.RoundToInt(v);

    /// <summary>
    /// The ground-plane part of a position: (x, z).
    /// </summary>
    public static Vector2 XZ(this Vector3 v) => new Vector2(v.x, v.z);
}
