// Stand-in for AiUnity's object extensions: a deep copy made by a JSON round trip.
using Newtonsoft.Json;

namespace AiUnity.Common.Extensions
{
    public static class ObjectExtensions
    {
        private static readonly JsonSerializerSettings CopySettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static T DeepCopy<T>(this T source)
        {
            if (source == null)
            {
                return default;
            }

            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source, CopySettings), CopySettings);
        }
    }
}
