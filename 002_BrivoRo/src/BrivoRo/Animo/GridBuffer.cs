/*
 * Keeps an undo/redo history of voxel grids. Each Record stores a copy of the grid returned by the
 * supplied function, and the history holds at most 20 grids. currentIndex points at the entry
 * matching the live grid. Undo and redo only move that index and hand back the stored grid, and
 * recording after an undo drops every later entry. BufferChanged fires on every record and every
 * successful index move, so listeners can refresh CanUndo and CanRedo.
 */
using System;
using System.Collections.Generic;

namespace BrivoRo.Animo
{
    public class GridBuffer
    {
        public event Action<GridBuffer> BufferChanged;

        /// <summary>
        /// True when at least two entries exist and the index is 1 or more. Example: 3 entries at
        /// index 2 gives true, at index 0 gives false.
        /// </summary>
        public bool CanUndo => 1 < buffer.Count && !(0 > currentIndex - 1);
        /// <summary>
        /// True when an entry exists after the current index. After Clear's first Record the index
        /// is 0, so this needs at least two entries.
        /// </summary>
        public bool CanRedo => 0 < currentIndex + 1 && currentIndex + 1 < buffer.Count;
        public int Count => buffer.Count;

        private readonly List<VoxelGrid> buffer = new List<VoxelGrid>(maxBufferSize);
        private int currentIndex;
        private readonly Func<VoxelGrid> getGrid;
        private const int maxBufferSize = 20;

        public GridBuffer(Func<VoxelGrid> getGrid) => this.getGrid = getGrid;

        /// <summary>
        /// Setting the index to -1 makes the following Record land on index 0, so the history
        /// restarts with the current grid as its only entry. If the grid function returns null, the
        /// buffer stays empty at -1.
        /// </summary>
        public void Clear()
        {
            buffer.Clear();
            currentIndex = -1;
            Record();
        }

        public void Record()
        {
            var grid = getGrid();
            if (grid == null) return;

            currentIndex++;
            // Truncates the redo branch. Example: entries A,B,C at index 0 after two undos.
            // Recording D raises the index to 1, removes B and C, and leaves A,D.
            if (currentIndex < buffer.Count)
            {
                buffer.RemoveRange(currentIndex, buffer.Count - currentIndex);
            }
            // A copy is stored so later edits to the live grid do not change the history.
            buffer.Add(getGrid().Copy());


            // On the 21st entry the oldest is dropped and the index moves back one, so it still
            // points at the newest entry, at 19.
            if (buffer.Count > maxBufferSize)
            {
                buffer.RemoveAt(0);
                currentIndex--;
            }

            BufferChanged?.Invoke(this);
        }

        /// <summary>
        /// The returned grid is the stored copy itself, so a caller that edits it also changes the
        /// history entry.
        /// </summary>
        public bool TryUndo(out VoxelGrid grid)
        {
            grid = null;
            var nextIndex = currentIndex - 1;

            if (1 < buffer.Count && !(0 > nextIndex))
            {
                grid = SetIndexAndGetElement(nextIndex);
                return true;
            }
            else return false;
        }

        public bool TryRedo(out VoxelGrid grid)
        {
            grid = null;
            var nextIndex = currentIndex + 1;

            if (0 < nextIndex && nextIndex < buffer.Count)
            {
                grid = SetIndexAndGetElement(nextIndex);
                return true;
            }
            else return false;
        }

        private VoxelGrid SetIndexAndGetElement(int index)
        {
            // The element is read before the index changes, and listeners are notified after, so
            // they see the new index.
            var result = buffer[index];
            currentIndex = index;
            BufferChanged?.Invoke(this);
            return result;
        }
    }
}
