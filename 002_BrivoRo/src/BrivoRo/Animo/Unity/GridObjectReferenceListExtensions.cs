using System.Collections.Generic;

namespace BrivoRo.Animo.Unity
{
    public static class GridObjectReferenceListExtensions
    {
        /// <summary>
        /// Fills result with the level's behaviour of each referenced object, in order; a reference
        /// whose object is missing, or whose behaviour is not a <typeparamref name="TBehaviour"/>, gives null.
        /// </summary>
        public static void GetBehaviours<T, TBehaviour>(this GridObjectReferenceList<T> references, Level level, List<TBehaviour> result)
            where T : GridObject
            where TBehaviour : GridObjectBehaviour
        {
            result.Clear();
            foreach (var reference in references.List)
                result.Add(reference == null ? null : level.Controller.GetObjectBehaviour(reference.InstanceId) as TBehaviour);
        }
    }
}
