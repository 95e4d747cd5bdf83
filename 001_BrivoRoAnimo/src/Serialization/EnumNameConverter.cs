/*
 * Serves both enums and nullable enums. Writing looks the boxed value up in a per-type map that
 * FirstNames builds once, and writes the number when the value has no name. Reading hands strings
 * to Enum.Parse and integers to Enum.ToObject.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

namespace BrivoRo.Animo.Serialization
{
    /// <summary>
    /// Writes an enum value by the first name declared for it, so a value with aliases (TypeIds.Crystal
    /// and its older names) is always written the same way; reads any of its names or a number.
    /// </summary>
    public class EnumNameConverter : JsonConverter
    {
        private static readonly ConcurrentDictionary<Type, Dictionary<object, string>> NamesByType = new ConcurrentDictionary<Type, Dictionary<object, string>>();

        public override bool CanConvert(Type objectType) => (Nullable.GetUnderlyingType(objectType) ?? objectType).IsEnum;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            // A nullable enum boxes as its underlying enum, so GetType gives the enum type and
            // both forms share one cache entry.
            var names = NamesByType.GetOrAdd(value.GetType(), FirstNames);
            if (names.TryGetValue(value, out var name)) writer.WriteValue(name);
            else writer.WriteValue(Convert.ToInt64(value));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var enumType = Nullable.GetUnderlyingType(objectType) ?? objectType;
            return reader.TokenType switch
            {
                JsonToken.Null when enumType != objectType => null,
                JsonToken.String => Enum.Parse(enumType, (string)reader.Value, ignoreCase: true),
                JsonToken.Integer => Enum.ToObject(enumType, reader.Value),
                _ => throw new JsonSerializationException($"Unexpected {reader.TokenType} for {enumType.Name}"),
            };
        }

        private static Dictionary<object, string> FirstNames(Type enumType)
        {
            var names = new Dictionary<object, string>();
            foreach (var field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                names.TryAdd(field.GetValue(null), field.Name);
            return names;
        }
    }
}
