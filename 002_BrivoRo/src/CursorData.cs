/*
 * Holds a cursor texture and hotspot for each of Windows and Mac, with value equality over all
 * four fields, so two values match only when every texture and hotspot matches. The
 * FormerlySerializedAs attributes let data saved under the older names Texture and Hotspot load
 * into the Windows fields.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public struct CursorData: IEquatable<CursorData>
{
    [FormerlySerializedAs("Texture")]
    public Texture2D WindowsTexture;
    public Texture2D MacTexture;
    [FormerlySerializedAs("Hotspot")]
    public Vector2 WindowsHotspot;
    public Vector2 MacHotspot;

    public bool Equals(CursorData other)
    {
        // Textures go through the static object.Equals, so two null textures count as equal.
        return Equals(WindowsTexture, other.WindowsTexture) && Equals(MacTexture, other.MacTexture) && WindowsHotspot.Equals(other.WindowsHotspot) && MacHotspot.Equals(other.MacHotspot);
    }

    public override bool Equals(object obj)
    {
        return obj is CursorData other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(WindowsTexture, MacTexture, WindowsHotspot, MacHotspot);
    }

    public static bool operator ==(CursorData left, CursorData right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(CursorData left, CursorData right)
    {
        return !(left == right);
    }
}
