using Newtonsoft.Json;

namespace BrivoRo.Animo.Serialization
{
    /// <summary>
    /// The JSON settings of the core: enums by their first declared name, grid objects by their TypeId (see
    /// GridObjectConverter).
    /// </summary>
    public static class AnimoSerializer
    {
        public static JsonSerializerSettings Settings { get; } = new JsonSerializerSettings
        {
            Converters = { new EnumNameConverter(), new GridObjectConverter() },
        };

        public static JsonSerializer Serializer { get; } = JsonSerializer.Create(Settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        public static string ToJson(object value, bool indented = false) =>
            JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None, Settings);
    }
}
