/*
 * Checks VoxelGrid and ObjectRegistry rules without running a simulation step. It covers which
 * type ids may share a cell and whether each type's access set is closed over what it creates or
 * transforms into. It also covers where placement is allowed, how objects are found and removed,
 * how floor changes move or destroy objects, and whether JSON and Copy keep terrain, materials and
 * objects. All changes use the Immediate methods, so their effect can be asserted on the very next
 * line.
 */
using System.Collections.Generic;
using System.Linq;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Objects.Obstacle;
using Xunit;

namespace BrivoRo.Tests.Core
{
    public class VoxelGridTests
    {
        [Fact]
        public void OverlapFollowsOccupancyAndStepping()
        {
            // Overlap is decided per pair of type ids. A character may share a cell with a
            // crystal, and a crystal with a player. A character may not share with an obstacle or
            // an Autonimo, two crystals may not share, and a crystal may not share with an
            // obstacle.
            var character = ObjectRegistry.GetInfo(TypeIds.Character);
            var crystal = ObjectRegistry.GetInfo(TypeIds.Crystal);

            Assert.True(character.CanOverlap(TypeIds.Crystal));
            Assert.True(crystal.CanOverlap(TypeIds.Player));
            Assert.False(character.CanOverlap(TypeIds.Obstacle));
            Assert.False(character.CanOverlap(TypeIds.Autonimo));
            Assert.False(crystal.CanOverlap(TypeIds.Crystal));
            Assert.False(crystal.CanOverlap(TypeIds.Obstacle));
        }

        [Fact]
        public void AccessSetIsClosedOverCreatesAndTransforms()
        {
            // For every registered type, the access set must contain the type itself. For each
            // type it reaches, the set must also contain everything that type creates or
            // transforms into, with a null CreatesObjects or TransformsInto treated as empty.
            foreach (var info in ObjectRegistry.Infos)
            {
                var set = new HashSet<TypeIds>();
                info.GetAccessSet(set);

                Assert.Contains(info.TypeId, set);
                foreach (var id in set)
                {
                    var reached = ObjectRegistry.GetInfo(id);
                    Assert.All(reached.CreatesObjects ?? new TypeIds[0], it => Assert.Contains(it, set));
                    Assert.All(reached.TransformsInto ?? new TypeIds[0], it => Assert.Contains(it, set));
                }
            }
        }

        [Fact]
        public void PlacesOnlyWhereAllowedAndFindsAndRemoves()
        {
            // A 4 by 4 grid at floor height 2, with (3,3) made floorless; valid cells run from 0
            // to 3 on each axis.
            var grid = VoxelGrid.CreateFlat((4, 4), 2);
            grid.TrySetFloorHeightImmediateAt((3, 3), null);
            var obstacle = new ObstacleObject();
            var crystal = new CrystalObject();
            var character = new CharacterObject(7, 1);

            // The obstacle takes (1,1), so the crystal is refused there, at (4,0) past the edge,
            // and at (3,3) with no floor.
            Assert.True(grid.PlaceOnImmediate(obstacle, new Vec2Int(1, 1)));
            Assert.False(grid.PlaceOnImmediate(crystal, new Vec2Int(1, 1)));
            Assert.False(grid.PlaceOnImmediate(crystal, new Vec2Int(4, 0)));
            Assert.False(grid.PlaceOnImmediate(crystal, new Vec2Int(3, 3)));
            // Only the cell of the given position is used: the crystal asks for Y 0 but ends at
            // the floor height of 2, keeping the given direction.
            Assert.True(grid.PlaceOnImmediate(crystal, new GridTransform(new Vec3Int(2, 0, 2), Directions.Left)));
            // A character may join the crystal's cell. Placing the crystal again fails while it is
            // already on the grid, even on the empty (0,0).
            Assert.True(grid.PlaceOnImmediate(character, new Vec2Int(2, 2)));
            Assert.False(grid.PlaceOnImmediate(crystal, new Vec2Int(0, 0)));

            Assert.Equal(new Vec3Int(2, 2, 2), crystal.Position);
            Assert.Equal(Directions.Left, crystal.Direction);
            Assert.Same(crystal, grid.GetObjectAt<CrystalObject>((2, 2)));
            Assert.Same(obstacle, grid.GetObjectById(obstacle.InstanceId));
            Assert.Same(character, grid.GetCharacter(7));
            // IsStoodUpon reports the character sharing the crystal's cell, and that cell now
            // refuses another UI_Character.
            Assert.True(crystal.IsStoodUpon);
            Assert.False(grid.CanPlace(TypeIds.UI_Character, (2, 2)));

            // Removal drops the crystal from membership and lookup by id, but its last Cell value
            // stays readable.
            Assert.True(grid.RemoveFromGridImmediate(crystal));
            Assert.False(grid.Contains(crystal));
            Assert.False(crystal.IsOnGrid);
            Assert.Null(grid.GetObjectById(crystal.InstanceId));
            Assert.Equal(new Vec2Int(2, 2), crystal.Cell);

            // Destroying the obstacle clears (1,1) and marks it as destroyed, after which it can
            // no longer be placed; only the character remains in Objects.
            obstacle.DestroyImmediate();
            Assert.True(obstacle.WasDestroyedOrTransformed);
            Assert.Empty(grid.GetObjectsAt((1, 1)));
            Assert.False(grid.PlaceOnImmediate(obstacle, new Vec2Int(0, 0)));
            Assert.Equal(new GridObject[] { character }, grid.Objects);
        }

        [Fact]
        public void FloorChangesCarryObjectsAndVoidDestroysThem()
        {
            var grid = VoxelGrid.CreateFlat((3, 3), 1);
            var crystal = grid.PlaceOnImmediate<CrystalObject>((1, 1));
            var obstacle = grid.PlaceOnImmediate<ObstacleObject>((0, 1));

            // Raising the crystal's floor from 1 to 3 lifts the crystal to Y 3. Removing the
            // obstacle's floor turns the cell to Air and destroys the obstacle, and a cell outside
            // the 3 by 3 grid returns false.
            Assert.True(grid.TrySetFloorHeightImmediateAt((1, 1), 3));
            Assert.Equal(3, crystal.Position.Y);
            Assert.True(grid.TrySetFloorHeightImmediateAt((0, 1), null));
            Assert.Equal(GroundMaterials.Air, grid.GetGroundMaterialAt((0, 1)));
            Assert.True(obstacle.IsDestroyed);
            Assert.False(grid.TrySetFloorHeightImmediateAt((5, 1), 1));
        }

        [Fact]
        public void JsonAndCopyKeepTerrainMaterialsAndObjects()
        {
            // Floors is indexed by X and then Z, so [[1,null],[2,0],[0,1]] gives (0,0)=1,
            // (0,1)=void, (1,0)=2, (1,1)=0, (2,0)=0 and (2,1)=1. Cells without a material entry
            // read as Ground.
            const string json = @"{""Size"":{""X"":3,""Z"":2},
                ""Floors"":[[1,null],[2,0],[0,1]],
                ""Materials"":[{""Cell"":{""X"":0,""Z"":1},""Material"":""DeepWater""},{""Cell"":{""X"":1,""Z"":1},""Material"":""Water""},{""Cell"":{""X"":2,""Z"":1},""Material"":""Lava""}],
                ""Objects"":[{""TypeId"":""Peacefly"",""VariantId"":2,""Transform"":{""Position"":{""X"":2,""Y"":0,""Z"":0},""Direction"":""Right""}},
                             {""TypeId"":""Character"",""CharacterId"":4,""VariantId"":1,""Transform"":{""Position"":{""X"":1,""Y"":0,""Z"":1},""Direction"":""Back""}}]}";

            var grid = VoxelGrid.FromJson(json);
            var copy = grid.Copy();

            // Every check runs on the parsed grid, its copy, and a grid re-parsed from the copy's
            // JSON, so both Copy and ToJson must keep every field.
            foreach (var g in new[] { grid, copy, VoxelGrid.FromJson(copy.ToJson()) })
            {
                Assert.Equal(new int?[] { 1, null, 2, 0, 0, 1 }, new[] { (0, 0), (0, 1), (1, 0), (1, 1), (2, 0), (2, 1) }.Select(c => g.GetFloorHeight(c)));
                Assert.Equal(GroundMaterials.DeepWater, g.GetGroundMaterialAt((0, 1)));
                Assert.Equal(GroundMaterials.Water, g.GetGroundMaterialAt((1, 1)));
                Assert.Equal(GroundMaterials.Lava, g.GetGroundMaterialAt((2, 1)));
                Assert.Equal(GroundMaterials.Ground, g.GetGroundMaterialAt((0, 0)));
                // The object whose TypeId is Peacefly is looked up at (2,0) as a CrystalObject,
                // keeping variant 2 and the Right direction.
                var crystal = g.GetObjectAt<CrystalObject>((2, 0));
                Assert.Equal((2, Directions.Right), (crystal.VariantId, crystal.Direction));
                Assert.Equal(new Vec3Int(1, 0, 1), g.GetCharacter(4).Position);
            }

            // Copy keeps instance ids and gives identical JSON, but its characters and its
            // simulation runner are new instances.
            Assert.Equal(grid.ToJson(), copy.ToJson());
            Assert.Equal(grid.Objects.Select(o => o.InstanceId), copy.Objects.Select(o => o.InstanceId));
            Assert.NotSame(grid.Characters[0], copy.Characters[0]);
            Assert.NotSame(grid.SimulationRunner, copy.SimulationRunner);
        }
    }
}
