/*
 * Serializable character data. CharacterNetwork holds one sprite. CharacterVision holds a vision
 * grid of Size.x by Size.y cells stored row-major as bools, the character's cell in it, and a list
 * of affinities. OnValidate keeps the array length and character cell consistent with Size.
 */
using System;
using System.Linq;
using BrivoRo.Animo.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class CharacterNetwork
{
    public Sprite NetworkSprite;
}

[Serializable]
public class CharacterVision
{
    [FormerlySerializedAs("VisionImage")]
    public Sprite VisionSprite;
    public Vector2Int Size = new Vector2Int(5, 5);
    public Vector2Int CharPosition = new Vector2Int(2, 2);
    public bool[] VisionMask;
    public System.Collections.Generic.List<CompassAsset> Affinities = new System.Collections.Generic.List<CompassAsset>();

    /// <summary>
    /// 25 entries, all true, matching the default 5×5 size.
    /// </summary>
    public static readonly bool[] DefaultVisionMask = 
        new int[]{ 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01, 0b01 }.Select(it => it != 0).ToArray();
    public bool this[int x, int y]
    {
        get => VisionMask[GetArrayOffset(x, y)];
        set => VisionMask[GetArrayOffset(x, y)] = value;
    }
    
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public int GetArrayOffset(int x, int z) => z * Size.x + x;

    public void OnValidate()
    {
        int size = Size.x * Size.y;

        // A length mismatch replaces the mask with a new all-false array, so resizing discards
        // every earlier cell.
        if (VisionMask.Length != size)
            VisionMask = new bool[size];
            
        CharPosition.x = Mathf.Clamp(CharPosition.x, 0, Size.x - 1);          
        CharPosition.y = Mathf.Clamp(CharPosition.y, 0, Size.y - 1);

        if (size > 0)
        {
            // The character's own cell is always set visible after CharPosition has been clamped
            // into the grid.
            this[CharPosition.x, CharPosition.y] = true;
        }
    }
}
