/*
 * Round-trips polymorphic grid objects through JSON, using the TypeId as a discriminator.
 * WriteJson walks the JSON contract of the runtime type. ReadJson loads the whole object, asks
 * ObjectRegistry for a fresh instance of the named type, and then lets the serializer populate its
 * remaining members.
 */
using System;
using BrivoRo.Animo.Constants;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace BrivoRo.Animo.Serialization
{
    /// <summary>
    /// Writes a grid object as {"TypeId": ..., then its [JsonProperty] members}; reads it back by
    /// creating the kind that ObjectRegistry has for the TypeId and filling it in.
    /// </summary>
    public class GridObjectConverter : JsonConverter
    {
        private const string TypeIdProperty = "TypeId";

        public override bool CanConvert(Type objectType) => typeof(GridObject).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is not GridObject obj)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName(TypeIdProperty);
            // The TypeId goes through the serializer so the same enum converters apply as when it
            // is read back.
            serializer.Serialize(writer, obj.TypeId);
            var contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(obj.GetType());
            foreach (var property in contract.Properties)
            {
                // Ignored members and write-only members are skipped.
                if (property.Ignored || !property.Readable) continue;
                writer.WritePropertyName(property.PropertyName);
                serializer.Serialize(writer, property.ValueProvider.GetValue(obj));
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;

            var json = JObject.Load(reader);
            var typeToken = json[TypeIdProperty] ?? throw new JsonSerializationException($"Grid object without {TypeIdProperty}: {json}");
            var typeId = typeToken.ToObject<TypeIds>(serializer);
            var obj = ObjectRegistry.GetInfo(typeId).CreateObject();
            // For example, a tree's TypeId read where a narrower GridObject subtype is expected is
            // refused here rather than failing on a later cast.
            if (!objectType.IsInstanceOfType(obj))
                throw new JsonSerializationException($"{typeId} is a {obj.GetType().Name}, not a {objectType.Name}");

            // TypeId is removed so that Populate does not try to set it on the object.
            json.Remove(TypeIdProperty);
            using var objectReader = json.CreateReader();
            // Members absent from the JSON keep the values that CreateObject gave them.
            serializer.Populate(objectReader, obj);
            return obj;
        }
    }
}
