// Stand-in for the Unity engine (Resources); not the real thing.
// Format: Resources/<name>.json beside the built assembly holds one asset, a JSON object of its serialized
// fields (public or [SerializeField]; for the stand-ins' own types, their settable properties too):
//  - a ScriptableObject: {field: value, ...}; "type": "TypeName" picks a subclass; nested assets inline;
//  - a prefab (asked for as GameObject or a Component type, or held in such a field):
//    {"name": "...", "active": true,
//     "components": [{"type": "TypeName", "enabled": true, field: value, ...}], "children": [ prefab, ... ]};
//    a "Transform"/"RectTransform" entry sets localPosition, localScale, sizeDelta, ... on the object's transform;
//  - in a GameObject/Component field, a string "/Child/Grandchild" ("/" = root) names an object of the same
//    prefab; any other string in a field of an engine object type is the name of another resource;
//  - a TextAsset is Resources/<name>.txt or .json (or the name itself), read as text;
//  - art (Sprite, Material, Texture2D, ...) is a blank placeholder: {} or a name string makes an empty one.
// Type names are resolved by full name, then by short name, across the loaded assemblies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        private static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (_cache.TryGetValue(path, out var cached) && cached)
            {
                // One asset per name, whatever type it is asked for as, as in the engine.
                var cachedRoot = cached as GameObject ?? (cached as Component)?.gameObject;
                var fit = type.IsInstanceOfType(cached) ? cached
                    : cachedRoot != null && type == typeof(GameObject) ? cachedRoot
                    : cachedRoot != null && typeof(Component).IsAssignableFrom(type) ? cachedRoot.GetComponent(type)
                    : null;
                if (fit)
                {
                    return fit;
                }
            }
            Object result;
            if (type == typeof(TextAsset))
            {
                var file = new[] { path + ".txt", path + ".json", path }.Select(p => Path.Combine(Folder, p)).FirstOrDefault(File.Exists);
                result = file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            else
            {
                var file = Path.Combine(Folder, path + ".json");
                result = File.Exists(file) ? (Object)Read(JToken.Parse(File.ReadAllText(file)), type, null, path) : null;
                if (result)
                {
                    var root = result as GameObject ?? (result as Component)?.gameObject;
                    if (root != null)
                    {
                        root.name = Path.GetFileName(path);
                    }
                    else if (result.name == "")
                    {
                        result.name = Path.GetFileName(path);
                    }
                }
            }
            if (result)
            {
                _cache[path] = result;
            }
            return result;
        }

        internal static void ClearCache() => _cache.Clear();

        internal static Type ResolveType(string name)
        {
            lock (_types)
            {
                if (_types.TryGetValue(name, out var found))
                {
                    return found;
                }
                var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        return e.Types.Where(t => t != null);
                    }
                }).ToArray();
                var type = all.FirstOrDefault(t => t.FullName == name)
                    ?? all.Where(t => t.Name == name).OrderBy(t => t.Assembly.GetName().Name.StartsWith("BrivoRo") ? 0 : 1).FirstOrDefault()
                    ?? throw new InvalidOperationException($"Resources: unknown type '{name}'.");
                return _types[name] = type;
            }
        }

        /// <summary>
        /// Turns a JSON value into a value of the given type; <paramref name="prefabRoot"/> resolves "/path" references.
        /// An asset read for <paramref name="cachePath"/> is cached before its fields are read, so assets that name each
        /// other resolve to the same instances.
        /// </summary>
        private static object Read(JToken token, Type type, GameObject prefabRoot, string cachePath = null)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go;
                if (token.Type == JTokenType.String)
                {
                    var s = (string)token;
                    if (!s.StartsWith("/"))
                    {
                        return Load(s, type);
                    }
                    go = prefabRoot == null ? null : s == "/" ? prefabRoot : prefabRoot.transform.Find(s.Substring(1))?.gameObject;
                }
                else
                {
                    go = BuildPrefab((JObject)token);
                }
                return go == null || type == typeof(GameObject) ? go : go.GetComponent(type);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (token.Type == JTokenType.String && (File.Exists(Path.Combine(Folder, (string)token + ".json"))
                    || type == typeof(TextAsset) && File.Exists(Path.Combine(Folder, (string)token + ".txt"))))
                {
                    return Load((string)token, type);
                }
                var obj = token is JObject j && j["type"] != null ? ResolveType((string)j["type"]) : type;
                var asset = (Object)Cloner.NewInstance(obj.IsAbstract ? type : obj);
                if (cachePath != null)
                {
                    _cache[cachePath] = asset;
                }
                if (token is JObject fields)
                {
                    Populate(asset, fields, prefabRoot);
                }
                else if (token.Type == JTokenType.String)
                {
                    asset.name = (string)token;
                }
                return asset;
            }
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = token.Select(t => Read(t, element, prefabRoot)).ToArray();
                var array = Array.CreateInstance(element, items.Length);
                Array.Copy(items, array, items.Length);
                return type.IsArray ? array : Activator.CreateInstance(type, array);
            }
            if (token is JObject o && !type.IsPrimitive && Cloner.IsSerializable(type) && type.Assembly != typeof(Object).Assembly)
            {
                var target = o["type"] != null ? Cloner.NewInstance(ResolveType((string)o["type"])) : Cloner.NewInstance(type);
                Populate(target, o, prefabRoot);
                return target;
            }
            return token.ToObject(type);
        }

        /// <summary>Sets the serialized fields (and, on the stand-ins' own types, the settable properties) named in the JSON object.</summary>
        private static void Populate(object target, JObject json, GameObject prefabRoot)
        {
            var type = target.GetType();
            var fields = Cloner.SerializedFields(type);
            foreach (var p in json.Properties().Where(p => p.Name != "type"))
            {
                var field = fields.FirstOrDefault(f => f.Name == p.Name);
                if (field != null)
                {
                    field.SetValue(target, Read(p.Value, field.FieldType, prefabRoot));
                    continue;
                }
                var prop = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                var setter = prop?.GetSetMethod(prop.DeclaringType.Assembly == typeof(Object).Assembly);
                if (setter != null)
                {
                    setter.Invoke(target, new[] { Read(p.Value, prop.PropertyType, prefabRoot) });
                }
                else if (p.Name != "name" || target is not Object)
                {
                    Debug.LogWarning($"Resources: {type.Name} has no serialized field '{p.Name}'.");
                }
                else
                {
                    ((Object)target).name = (string)p.Value;
                }
            }
            Cloner.FillDefaults(target);
        }

        private static GameObject BuildPrefab(JObject desc)
        {
            var parts = new List<(object Target, JObject Fields)>();
            var root = BuildTree(desc, parts);
            foreach (var (target, fields) in parts)
            {
                Populate(target, fields, root);
            }
            return root;
        }

        private static GameObject BuildTree(JObject desc, List<(object, JObject)> parts)
        {
            var go = new GameObject((string)desc["name"] ?? "Prefab", true)
            {
                _activeSelf = (bool?)desc["active"] ?? true,
            };
            foreach (JObject c in (desc["components"] as JArray ?? new JArray()).Cast<JObject>())
            {
                var type = ResolveType((string)c["type"]);
                Component component;
                if (typeof(Transform).IsAssignableFrom(type))
                {
                    component = type == typeof(RectTransform) ? go.ReplaceTransform() : go.transform;
                }
                else
                {
                    component = (Component)Cloner.NewInstance(type);
                    go.AttachComponent(component);
                }
                parts.Add((component, c));
            }
            foreach (JObject child in (desc["children"] as JArray ?? new JArray()).Cast<JObject>())
            {
                BuildTree(child, parts).transform.SetParent(go.transform, false);
            }
            return go;
        }
    }
}
