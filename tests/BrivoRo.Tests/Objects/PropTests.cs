/*
 * Checks which objects fire and the axe can destroy. A salamander standing in fire keeps the fire
 * burning at its cell and survives, while the destructible prop next to it is burned away. An axe
 * slash breaks a destructible prop but leaves an NPC obstacle in the same cell intact.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Axe;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.DestructibleProp;
using BrivoRo.Animo.Objects.Fire;
using BrivoRo.Animo.Objects.NpcObstacle;
using BrivoRo.Animo.Objects.Salamander;
using Xunit;

namespace BrivoRo.Tests.Objects
{
    public class PropTests
    {
        [Fact]
        public void SalamanderKeepsItsFireWhichBurnsAPropUp()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(2, 1));
            var salamander = grid.PlaceOnImmediate<SalamanderObject>(new Vec2Int(0, 0));
            var prop = grid.PlaceOnImmediate<DestructiblePropObject>(new Vec2Int(1, 0));
            grid.PlaceOnImmediate<FireObject>(new Vec2Int(0, 0));

            // Twenty simulation steps: by then the prop has burned away, the salamander is still
            // there, and fire is still found at its cell.
            for (var i = 0; i < 20; i++) grid.SimulationRunner.Simulate();

            Assert.True(prop.IsDestroyed);
            Assert.False(salamander.IsDestroyed);
            Assert.NotNull(grid.GetObjectAt<FireObject>(new Vec2Int(0, 0)));
        }

        [Fact]
        public void AxeBreaksAPropButNotAnNpcObstacle()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(2, 2));
            var character = new CharacterObject(1, 0);
            // Placement and holding both return whether they worked. They are asserted here so
            // that a failed setup cannot pass the later checks by accident.
            Assert.True(grid.PlaceOnImmediate(character, new GridTransform(Vec3Int.Zero, Directions.Forward)));
            Assert.True(character.TryHoldImmediate(new AxeObject()));
            var prop = grid.PlaceOnImmediate<DestructiblePropObject>(new Vec2Int(0, 1));

            character.NextAction = CharacterObject.Actions.UseItem;
            grid.SimulationRunner.Simulate();
            Assert.True(prop.IsDestroyed);

            // The obstacle goes into the cell the broken prop occupied, so the same slash reaches
            // it.
            var obstacle = grid.PlaceOnImmediate<NpcObstacleObject>(new Vec2Int(0, 1));
            character.NextAction = CharacterObject.Actions.UseItem;
            grid.SimulationRunner.Simulate();
            Assert.False(obstacle.IsDestroyed);
        }
    }
}
