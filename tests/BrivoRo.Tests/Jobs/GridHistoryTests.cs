/*
 * Records 24 snapshots of a 3×3 grid into a GridBuffer that keeps at most 20 entries, counting
 * BufferChanged events as it goes. It then undoes back to the oldest copy kept and redoes forward
 * one step. Finally it checks that recording after an undo drops the redo entries.
 */
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using Xunit;

namespace BrivoRo.Tests.Jobs
{
    /// <summary>Job 22: undo and redo over at most 20 grid copies.</summary>
    public class GridHistoryTests
    {
        [Fact]
        public void UndoRedoWalkTheCopiesAndKeepAtMostTwenty()
        {
            var grid = VoxelGrid.CreateFlat(new Vec2Int(3, 3));
            var buffer = new GridBuffer(() => grid);
            var changes = 0;
            buffer.BufferChanged += _ => changes++;
            buffer.Clear();
            Assert.False(buffer.CanUndo);
            Assert.False(buffer.TryUndo(out _));

            // Each record copies the grid as it is now: floor height of cell (0,0) = entry number.
            for (var h = 1; h <= 24; h++)
            {
                Assert.True(grid.TrySetFloorHeightImmediateAt(Vec2Int.Zero, h));
                buffer.Record();
            }
            Assert.Equal(20, buffer.Count);
            // The 25 changes are one for Clear plus one for each of the 24 records, so every
            // record raises the event, even after the cap starts dropping old entries.
            Assert.Equal(25, changes);
            Assert.False(buffer.TryRedo(out _));

            var undone = 0;
            VoxelGrid last = null;
            while (buffer.TryUndo(out var g))
            {
                undone++;
                last = g;
            }
            // Twenty entries allow 19 undos; heights 1 to 4 were dropped, so the oldest copy left
            // holds 5.
            Assert.Equal(19, undone);
            Assert.Equal(5, last.GetFloorHeight(Vec2Int.Zero));
            // Undo hands back a copy, never the live grid.
            Assert.NotSame(grid, last);

            Assert.True(buffer.TryRedo(out var redone));
            Assert.Equal(6, redone.GetFloorHeight(Vec2Int.Zero));
            Assert.True(buffer.CanRedo);

            // Recording after an undo drops the redo entries.
            buffer.Record();
            // After the redo the position is the entry holding 6, so recording drops the 18
            // entries after it, leaving 5, 6 and the new entry (the live grid at 24). That is 3
            // entries, and undo returns the one holding 6.
            Assert.Equal(3, buffer.Count);
            Assert.False(buffer.CanRedo);
            Assert.True(buffer.TryUndo(out var back));
            Assert.Equal(6, back.GetFloorHeight(Vec2Int.Zero));
        }
    }
}
