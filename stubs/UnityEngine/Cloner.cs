// Stand-in for the Unity engine (Instantiate's copying and the serialized-field rules); not the real thing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Which fields the engine serializes (public or [SerializeField], of a serializable type; for the stand-ins'
    /// own classes every such field), and deep copies of objects by those fields.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Assembly StubAssembly = typeof(Object).Assembly;

        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (_fields.TryGetValue(type, out var found))
            {
                return found;
            }
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var stub = t.Assembly == StubAssembly;
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType) && (stub
                        || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))))));
            }
            return _fields[type] = list.ToArray();
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                // Jagged arrays such as int[][] pass this test, though Unity's serializer skips
                // them.
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                // Nested lists such as List<List<int>> pass too, though Unity's serializer skips
                // them as well.
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        /// <summary>
        /// As the engine's serializer leaves no serialized field null: empty arrays, lists and strings, and a new
        /// instance of each serializable class, filled the same way.
        /// </summary>
        internal static void FillDefaults(object target, int depth = 0)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                var t = f.FieldType;
                if (f.DeclaringType.Assembly == StubAssembly || f.GetValue(target) != null || typeof(Object).IsAssignableFrom(t) || t.IsValueType)
                {
                    continue;
                }
                if (t.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (t == typeof(string))
                {
                    f.SetValue(target, "");
                }
                else if (depth < 7 && !t.IsAbstract && !t.IsInterface)
                {
                    var value = NewInstance(t);
                    if (!(value is IList))
                    {
                        FillDefaults(value, depth + 1);
                    }
                    f.SetValue(target, value);
                }
            }
        }

        internal static object NewInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        internal static void CopyFields(object src, object dst, IDictionary<object, object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
            }
        }

        /// <summary>Copy of a serialized value: objects inside the copied hierarchy are replaced by their copies, others kept.</summary>
        private static object CopyValue(object v, IDictionary<object, object> map)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string:
                    return v;
                case UnityEventBase:
                    // A copied UnityEvent starts empty here and loses its persistent listeners,
                    // which Unity's Instantiate carries over to the copy.
                    return NewInstance(v.GetType());
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++)
                    {
                        array.SetValue(CopyValue(a.GetValue(i), map), i);
                    }
                    return array;
                case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)NewInstance(v.GetType());
                    foreach (var item in list)
                    {
                        copy.Add(CopyValue(item, map));
                    }
                    return copy;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || !IsSerializable(type))
            {
                return v;
            }
            var target = type.IsValueType ? v : NewInstance(type);
            CopyFields(v, target, map);
            return target;
        }

        internal static Object InstantiateObject(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var asset = original.CloneObject();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && p.Key is not Transform).ToArray())
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            if (parent != null)
            {
                root.transform.SetParent(parent, worldPositionStays);
            }
            if (position.HasValue)
            {
                root.transform.position = position.Value;
            }
            if (rotation.HasValue)
            {
                root.transform.rotation = rotation.Value;
            }
            foreach (var go in map.Values.OfType<GameObject>())
            {
                go._isAsset = false;
                EngineHost.Register(go);
            }
            if (root.activeInHierarchy)
            {
                EngineHost.Activate(root);
            }
            return original is Component c ? (Object)map[c] : root;
        }

        /// <summary>Copies the objects and components of a hierarchy (not yet live); fields are copied afterwards.</summary>
        private static GameObject CopyTree(GameObject source, IDictionary<object, object> map)
        {
            var go = new GameObject(source.name, true, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                _activeSelf = source.activeSelf,
                hideFlags = source.hideFlags,
            };
            map[source] = go;
            go.transform.CopyLocalFrom(source.transform);
            map[source.transform] = go.transform;
            foreach (var c in source.ComponentList.Skip(1).Where(c => c))
            {
                var copy = (Component)NewInstance(c.GetType());
                go.AttachComponent(copy);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabled = b.enabled;
                }
                map[c] = copy;
            }
            foreach (var child in source.transform.Children.Where(t => t))
            {
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }
    }
}
