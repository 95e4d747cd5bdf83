using System;
using System.Collections.Generic;

namespace BrivoRo.Animo
{
    /// <summary>
    /// A saved reference (in an asset) to a grid object by its instance id, which a grid's copies
    /// share; GetObject finds it in any of them.
    /// </summary>
    [Serializable]
    public class GridObjectReference<T> where T : GridObject
    {
        public string Id;

        public GridObjectReference() { }

        public GridObjectReference(GridObject obj) => Id = obj?.InstanceId.ToString();

        public Guid InstanceId => Guid.TryParse(Id, out var id) ? id : Guid.Empty;

        /// <summary>
        /// Null when the grid has no such object or it is not a T.
        /// </summary>
        public T GetObject(VoxelGrid grid) => grid?.GetObjectById<T>(InstanceId);
    }

    [Serializable]
    public class GridObjectReferenceList<T> where T : GridObject
    {
        public List<GridObjectReference<T>> List = new List<GridObjectReference<T>>();

        /// <summary>
        /// Fills result with one entry per reference, in order; a reference not found gives null.
        /// </summary>
        public void GetObjects(VoxelGrid grid, List<T> result)
        {
            result.Clear();
            foreach (var reference in List)
                result.Add(reference?.GetObject(grid));
        }

        public int IndexOf(Guid instanceId) => List.FindIndex(it => it != null && it.InstanceId == instanceId);
    }
}
