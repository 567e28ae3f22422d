/*
 * Serializes and deserializes objects through one shared System.Text.Json options instance, which
 * writes indented JSON and leaves out null-valued properties on output.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace braneLix
{
    public static class JsonHelper
    {
        private static readonly JsonSerializerOptions _options =
            new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };

        public static string ToJson<T>(T obj)
            => JsonSerializer.Serialize(obj, _options);

        public static T FromJson<T>(string json)
            => JsonSerializer.Deserialize<T>(json, _options);
    }
}
