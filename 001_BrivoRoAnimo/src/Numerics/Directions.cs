namespace BrivoRo.Animo.Numerics
{
    /// <summary>
    /// The four facings on the grid's ground plane, in clockwise order seen from above. Up and Backward
    /// are the names that animation code gives Forward and Back.
    /// </summary>
    public enum Directions
    {
        NONE = 0,
        Forward = 1,
        Up = Forward,
        Right = 2,
        Back = 3,
        Backward = Back,
        Left = 4,
    }

    public static class DirectionsExtensions
    {
        /// <summary>
        /// Expresses an absolute vector in the frame of this facing, where the facing is forward (0,1)
        /// and its right is (1,0).
        /// </summary>
        public static Vec2Int GetRelativeVector(this Directions direction, Vec2Int absoluteVector)
        {
            Vec2Int forward = direction;
            var right = new Vec2Int(forward.Z, -forward.X);
            return new Vec2Int(
                absoluteVector.X * right.X + absoluteVector.Z * right.Z,
                absoluteVector.X * forward.X + absoluteVector.Z * forward.Z);
        }

        /// <summary>
        /// The inverse of GetRelativeVector: turns a vector given in this facing's frame into an absolute
        /// one. For example, Right relative to Forward is Right, and Right relative to Right is Back.
        /// </summary>
        public static Vec2Int GetAbsoluteDirection(this Directions direction, Vec2Int relativeVector)
        {
            Vec2Int forward = direction;
            var right = new Vec2Int(forward.Z, -forward.X);
            return right * relativeVector.X + forward * relativeVector.Z;
        }
    }
}
