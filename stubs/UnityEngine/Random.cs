// Stand-in for the Unity engine (Random, PropertyName); not the real thing.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _random = new System.Random();

        /// <summary>A float in [min, max] inclusive.</summary>
        public static float Range(float min, float max) => min + (max - min) * (float)(_random.Next(0, (1 << 24) + 1) / (double)(1 << 24));

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do
                {
                    v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                }
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }

    /// <summary>A name compared by value, as timeline notifications use for their ids.</summary>
    public readonly struct PropertyName : IEquatable<PropertyName>
    {
        private readonly string _name;
        public PropertyName(string name) => _name = name ?? "";
        public static implicit operator PropertyName(string name) => new PropertyName(name);
        public bool Equals(PropertyName other) => (_name ?? "") == (other._name ?? "");
        public override bool Equals(object obj) => obj is PropertyName p && Equals(p);
        public override int GetHashCode() => (_name ?? "").GetHashCode();
        public override string ToString() => _name ?? "";
    }
}
