using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;

namespace BrivoRo.Animo
{
    /// <summary>
    /// The ObjectInfo of every kind of grid object. Each non-abstract ObjectInfo record of the core
    /// with a parameterless constructor is found and registered on first use, under its TypeId and
    /// its Type; adding a kind takes only its record.
    /// </summary>
    public static class ObjectRegistry
    {
        private static readonly Dictionary<TypeIds, ObjectInfo> InfosById = new Dictionary<TypeIds, ObjectInfo>();
        private static readonly Dictionary<Type, ObjectInfo> InfosByType = new Dictionary<Type, ObjectInfo>();

        static ObjectRegistry()
        {
            foreach (var type in typeof(ObjectInfo).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(ObjectInfo).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                    continue;

                var info = (ObjectInfo)Activator.CreateInstance(type);
                if (!InfosById.TryAdd(info.TypeId, info))
                    throw new InvalidOperationException($"{type.Name} and {InfosById[info.TypeId].GetType().Name} both claim {info.TypeId}");
                if (!InfosByType.TryAdd(info.Type, info))
                    throw new InvalidOperationException($"{info.Type.Name} has two ObjectInfo records");
            }
        }

        public static IEnumerable<ObjectInfo> Infos => InfosById.Values;

        public static ObjectInfo GetInfo(TypeIds typeId) =>
            InfosById.TryGetValue(typeId, out var info) ? info : throw new KeyNotFoundException($"No ObjectInfo is registered for {typeId}");

        public static ObjectInfo GetInfo(Type type) =>
            InfosByType.TryGetValue(type, out var info) ? info : throw new KeyNotFoundException($"No ObjectInfo is registered for {type?.Name}");

        public static TypeIds ToTypeId(Type type) => GetInfo(type).TypeId;

        /// <summary>
        /// The number an animator receives for a kind; no kind gives that of None.
        /// </summary>
        public static int ToInt(TypeIds? typeId) => (int)(typeId ?? TypeIds.None);
    }
}
