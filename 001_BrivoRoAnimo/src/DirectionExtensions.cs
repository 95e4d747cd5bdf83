using BrivoRo.Animo.Numerics;

namespace BrivoRo.Animo
{
    public static class DirectionExtensions
    {
        /// <summary>
        /// An absolute direction expressed in the frame of this facing, as
        /// GridTransform.GetRelativeDirection does.
        /// </summary>
        public static Vec2Int GetRelativeDirection(this Directions direction, Vec2Int absoluteDirection) =>
            direction.GetRelativeVector(absoluteDirection);
    }
}
