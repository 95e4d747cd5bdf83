// Stand-in for the engine's Bounds, not the real thing; it sits with TextMeshPro, whose text bounds are its only use.
namespace UnityEngine
{
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
    }
}
