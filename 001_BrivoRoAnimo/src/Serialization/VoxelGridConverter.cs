/*
 * Maps a VoxelGrid to a plain GridData snapshot and back, and lets AnimoSerializer do the JSON
 * work on that snapshot. From walks every cell for its floor height and stored material and
 * collects the objects standing in cells. ToGrid builds a flat grid of the stored size and replays
 * floors, then materials, then objects onto it.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Serialization
{
    /// <summary>
    /// The JSON form of a grid, the same wherever a grid is stored (island assets, LevelData):
    /// {"Size": {"X","Z"}, "Floors": [[height or null per z] per x], "Materials": [{"Cell",
    /// "Material"} for each cell that is not Ground], "Objects": [objects standing in cells; held
    /// objects are inside their holder]}. It is always written with AnimoSerializer's settings.
    /// </summary>
    public class VoxelGridConverter : JsonConverter<VoxelGrid>
    {
        public override void WriteJson(JsonWriter writer, VoxelGrid value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            AnimoSerializer.Serializer.Serialize(writer, GridData.From(value));
        }

        public override VoxelGrid ReadJson(JsonReader reader, Type objectType, VoxelGrid existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var data = AnimoSerializer.Serializer.Deserialize<GridData>(reader);
            return data.ToGrid();
        }

        public struct MaterialEntry
        {
            public Vec2Int Cell;
            public GroundMaterials Material;
        }

        public class GridData
        {
            public Vec2Int Size;
            /// <summary>
            /// Indexed [x][z], so a 2 by 3 grid has two arrays of three heights each; null entries
            /// are kept as null.
            /// </summary>
            public int?[][] Floors;
            public List<MaterialEntry> Materials = new List<MaterialEntry>();
            public List<GridObject> Objects = new List<GridObject>();

            public static GridData From(VoxelGrid grid)
            {
                var data = new GridData { Size = grid.Size, Floors = new int?[grid.Size.X][] };
                for (var x = 0; x < grid.Size.X; x++)
                {
                    data.Floors[x] = new int?[grid.Size.Z];
                    for (var z = 0; z < grid.Size.Z; z++)
                    {
                        var cell = new Vec2Int(x, z);
                        data.Floors[x][z] = grid.GetFloorHeight(cell);
                        var material = grid.GetStoredMaterial(cell);
                        // Ground cells are left out, so only the other materials take space in the
                        // JSON.
                        if (material != GroundMaterials.Ground)
                            data.Materials.Add(new MaterialEntry { Cell = cell, Material = material });
                    }
                }
                foreach (var obj in grid.Objects)
                    if (obj.IsInCell)
                        data.Objects.Add(obj);
                return data;
            }

            public VoxelGrid ToGrid()
            {
                var grid = VoxelGrid.CreateFlat(Size, null);
                // Both loops stop at the smaller of Size and the stored arrays. A null Floors or a
                // null column makes the lifted comparison false, so cells with missing data stay
                // as CreateFlat made them.
                for (var x = 0; x < Size.X && x < Floors?.Length; x++)
                for (var z = 0; z < Size.Z && z < Floors[x]?.Length; z++)
                    grid.TrySetFloorHeightImmediateAt(new Vec2Int(x, z), Floors[x][z]);
                foreach (var entry in Materials)
                    grid.SetStoredMaterial(entry.Cell, entry.Material);
                // Objects come last so they are added onto the restored floors and materials. Null
                // entries are skipped, ground rules are not applied, and each object goes to its
                // stored Transform.
                foreach (var obj in Objects)
                    if (obj != null)
                        grid.AddImmediate(obj, obj.Transform, applyGroundRules: false);
                return grid;
            }
        }
    }
}
