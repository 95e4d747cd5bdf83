using System;

namespace BrivoRo.Animo.Tools
{
    public static class MathHelpers
    {
        public const float DefaultEpsilon = 1e-5f;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static bool IsApprox(float a, float b, float epsilon = DefaultEpsilon) => MathF.Abs(a - b) <= epsilon;

        /// <summary>
        /// True when a is above b or within epsilon of it, so a progress of 0.9999999 counts as 1.
        /// </summary>
        public static bool IsGreaterThanOrApproxEqualTo(this float a, float b, float epsilon = DefaultEpsilon) =>
            a > b || IsApprox(a, b, epsilon);
    }
}
