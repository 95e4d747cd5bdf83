// Stand-in for the Unity engine (UnityEngine.GameObject); not the real thing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _dontDestroyOnLoad;
        /// <summary>True for a prefab loaded as an asset: it takes no part in the frame loop.</summary>
        internal bool _isAsset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        internal GameObject(string name, bool isAsset, params Type[] components)
        {
            this.name = name;
            _isAsset = isAsset;
            var t = components.Any(c => typeof(RectTransform).IsAssignableFrom(c)) ? new RectTransform() : new Transform();
            t.Attach(this);
            _components.Add(t);
            if (!isAsset)
            {
                EngineHost.Register(this);
            }
            foreach (var c in components.Where(c => !typeof(Transform).IsAssignableFrom(c)))
            {
                AddComponent(c);
            }
        }

        internal List<Component> ComponentList => _components;
        internal bool IsLive => !_isAsset && !_destroyed;
        public Transform transform => (Transform)_components[0];
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and reports an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == _activeSelf)
            {
                return;
            }
            var before = activeInHierarchy;
            _activeSelf = value;
            EngineHost.HierarchyActiveChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return typeof(RectTransform).IsAssignableFrom(type) ? ReplaceTransform() : transform;
            }
            // Only the first type named in each RequireComponent is added here; Unity also adds
            // the second and third types when the attribute names them.
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!required.m_Type0.IsAbstract && GetComponent(required.m_Type0) == null)
                {
                    AddComponent(required.m_Type0);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(c);
            AttachComponent(c);
            if (IsLive && activeInHierarchy)
            {
                EngineHost.Activate(c);
            }
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.Attach(this);
            _components.Add(c);
        }

        internal RectTransform ReplaceTransform()
        {
            if (transform is RectTransform rt)
            {
                return rt;
            }
            var old = transform;
            rt = new RectTransform();
            rt.Attach(this);
            rt.TakeOver(old);
            _components[0] = rt;
            old._destroyed = true;
            return rt;
        }

        internal void DetachComponent(Component c) => _components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => _components.FirstOrDefault(c => c && type.IsInstanceOfType(c));

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
            => Walk(includeInactive).SelectMany(g => g._components).Where(c => c).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
            => Walk(includeInactive).SelectMany(g => g._components).Where(c => c).OfType<T>().ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy || _isAsset)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return default;
        }

        /// <summary>This object and its descendants, depth first; inactive ones only when asked.</summary>
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !_isAsset && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (var child in transform.Children.ToArray())
            {
                foreach (var g in child.gameObject.Walk(includeInactive))
                {
                    yield return g;
                }
            }
        }

        internal override void DestroyNow() => EngineHost.DestroyGameObject(this);
    }
}
