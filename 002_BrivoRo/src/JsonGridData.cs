/*
 * Parses the JSON text into a VoxelGrid on first access and caches it; editing the asset clears
 * the cache so the next access parses again.
 */
using BrivoRo.Animo;
using UnityEngine;

public class JsonGridData : ScriptableObject
{
    [TextArea(20,40)]
    public string Json;
    
    VoxelGrid _grid;
    public VoxelGrid Grid => _grid ??= VoxelGrid.FromJson(Json);
    [ReadOnly] public int Version = 1;
    
    void OnValidate() => _grid = null;
}
