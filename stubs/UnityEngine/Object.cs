// Stand-in for the Unity engine (UnityEngine.Object); not the real thing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { HideInHierarchy = 1 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    /// <summary>Base of engine objects; a destroyed object compares equal to null.</summary>
    public class Object
    {
        private static int _nextId;
        private int _id = ++_nextId;
        private string _name;
        internal bool _destroyed;

        public virtual string name { get => _name ?? ""; set => _name = value; }
        public HideFlags hideFlags { get; set; }
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => _id;

        public static implicit operator bool(Object o) => o is not null && !o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            var aNull = !a;
            var bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Copy of this object for Instantiate; GameObject, Component and ScriptableObject override it.</summary>
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy._id = ++_nextId;
            copy._destroyed = false;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.InstantiateObject(original, parent, worldPositionStays, null, null);
        public static Object Instantiate(Object original)
        {
            var copy = Cloner.InstantiateObject(original, null, true, null, null);
            return copy;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj)
            {
                EngineHost.ScheduleDestroy(obj, t);
            }
        }
        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                obj.DestroyNow();
            }
        }
        internal virtual void DestroyNow() => _destroyed = true;

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                // A child is handled by marking its root, whereas Unity acts only on root
                // GameObjects (or components on them) and otherwise warns and leaves the object
                // alone.
                go.transform.root.gameObject._dontDestroyOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => LiveObjects<T>(false).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
            => LiveObjects<T>(inactive == FindObjectsInactive.Include).ToArray();

        private static IEnumerable<T> LiveObjects<T>(bool includeInactive) where T : Object
        {
            foreach (var go in EngineHost.LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T g)
                {
                    yield return g;
                }
                foreach (var c in go.ComponentList)
                {
                    if (c is T t && (includeInactive || c is not Behaviour b || b.enabled))
                    {
                        yield return t;
                    }
                }
            }
        }
    }
}
