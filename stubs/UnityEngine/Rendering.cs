// Stand-in for the Unity engine (cameras, canvases, renderers, colliders, particles, physics); not the real thing.
// Nothing is drawn or simulated but rays against box colliders: values set are kept and read back.
using System;

namespace UnityEngine
{
    /// <summary>A perspective camera looking along its forward axis; screen points map onto its view.</summary>
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;

        private Vector3 ViewDirection(Vector3 screen)
        {
            var tan = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var aspect = (float)Screen.width / Screen.height;
            var x = (screen.x / Screen.width * 2f - 1f) * tan * aspect;
            var y = (screen.y / Screen.height * 2f - 1f) * tan;
            return transform.TransformDirection(new Vector3(x, y, 1f));
        }

        /// <summary>The first active and enabled camera.</summary>
        public static Camera main => Object.FindObjectOfType<Camera>();

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var tan = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var aspect = (float)Screen.width / Screen.height;
            return new Vector3((v.x / v.z / (tan * aspect) + 1f) * 0.5f * Screen.width, (v.y / v.z / tan + 1f) * 0.5f * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, ViewDirection(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + ViewDirection(position) * position.z;
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>How far along the ray it enters this collider's shape; a plain collider has none.</summary>
        internal virtual bool Intersect(Ray ray, out float distance)
        {
            distance = 0;
            return false;
        }
    }

    /// <summary>A box in its object's space, around <see cref="center"/>.</summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>The ray in the object's space, clipped to the box's three slabs; a ray starting inside hits at 0.</summary>
        internal override bool Intersect(Ray ray, out float distance)
        {
            var localOrigin = transform.InverseTransformPoint(ray.origin);
            var direction = transform.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
            var origin = localOrigin - center;
            float tIn = 0, tOut = float.PositiveInfinity;
            foreach (var (o, d, half) in new[] { (origin.x, direction.x, size.x / 2), (origin.y, direction.y, size.y / 2), (origin.z, direction.z, size.z / 2) })
            {
                if (d == 0)
                {
                    if (MathF.Abs(o) > half)
                    {
                        tOut = -1;
                    }
                    continue;
                }
                var (a, b) = ((-half - o) / d, (half - o) / d);
                tIn = MathF.Max(tIn, MathF.Min(a, b));
                tOut = MathF.Min(tOut, MathF.Max(a, b));
            }
            distance = tIn;
            return tIn <= tOut;
        }
    }

    public class Renderer : Component
    {
        private Material _material;
        public Material sharedMaterial { get; set; }

        /// <summary>The renderer's own copy of its shared material, made on first use, as the engine does.</summary>
        public Material material
        {
            get => _material ??= sharedMaterial ? Object.Instantiate(sharedMaterial) : new Material();
            set => _material = value;
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }
        private float _startSpeedMultiplier = 1f;

        public void Play() => isPlaying = true;
        public void Emit(EmitParams emitParams, int count) => particleCount += count;
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) => _system = system;
            public float startSpeedMultiplier { get => _system._startSpeedMultiplier; set => _system._startSpeedMultiplier = value; }
        }

        public struct EmitParams
        {
            public Color startColor { get; set; }
        }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        private static readonly System.Collections.Generic.List<string> _layers = new System.Collections.Generic.List<string> { "Default" };

        /// <summary>Layers are numbered by first use of their name.</summary>
        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var n in layerNames)
            {
                mask |= 1 << NameToLayer(n);
            }
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            if (!_layers.Contains(layerName))
            {
                _layers.Add(layerName);
            }
            return _layers.IndexOf(layerName) % 32;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Transform transform => collider ? collider.transform : null;
    }

    /// <summary>Rays meet the shapes of colliders; nothing else is simulated.</summary>
    public static class Physics
    {
        /// <summary>The nearest enabled collider of an active object on a layer of the mask that the ray enters within the distance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var nearest = maxDistance;
            foreach (var collider in Object.FindObjectsByType<Collider>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0 && collider.Intersect(ray, out var distance) && distance <= nearest)
                {
                    nearest = distance;
                    hitInfo.collider = collider;
                }
            }
            return hitInfo.collider;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen point in the rectangle's local space; a null camera means an overlay canvas.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }
    }
}
