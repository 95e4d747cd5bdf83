using UnityEngine;

namespace BrivoRo.Animo.Extensions
{
    public static class Vector2Extensions
    {
        /// <summary>
        /// Lays the vector on the ground plane: (x, 0, y).
        /// </summary>
        public static Vector3 ToVector3XZ(this Vector2 v) => new Vector3(v.x, 0, v.y);
    }
}
