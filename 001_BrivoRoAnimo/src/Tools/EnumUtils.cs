using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivoRo.Animo.Tools
{
    /// <summary>
    /// The distinct values of an enum in declaration order; an alias (a second name for the same
    /// value) appears once.
    /// </summary>
    public static class EnumUtils<T> where T : struct, Enum
    {
        public static IReadOnlyList<T> Values { get; } = Enum.GetValues(typeof(T)).Cast<T>().Distinct().ToArray();
    }
}
