/*
 * Thin Newtonsoft.Json wrappers: ToJson uses the given settings when supplied and the default
 * settings otherwise, and FromString parses a string into T.
 */
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR
{
    public static class SignalRJson
    {
        public static string ToJson<T>(T data, JsonSerializerSettings settings = null)
        {
            return settings != null ? JsonConvert.SerializeObject(data, settings) : JsonConvert.SerializeObject(data);
        }

        public static T FromString<T>(string data)
        {
            return JsonConvert.DeserializeObject<T>(data);
        }
    }
}
