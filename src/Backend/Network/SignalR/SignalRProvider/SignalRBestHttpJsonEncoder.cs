/*
 * Implements BestHTTP's IEncoder with Newtonsoft.Json for the SignalR JSON protocol. Encode writes
 * a value as UTF-8 into a pooled buffer that ends with the 0x1E record separator. DecodeAs parses
 * JSON directly from a buffer segment, and ConvertTo converts objects by serializing and
 * deserializing them.
 */
using System.IO;
using System.Text;
using BestHTTP.PlatformSupport.Memory;
using BestHTTP.SignalRCore;
using Newtonsoft.Json;

namespace Sydenor.Backend.Network.SignalR.SignalRProvider
{
    public sealed class SignalRBestHttpJsonEncoder : IEncoder
    {
        public object ConvertTo(System.Type toType, object obj)
        {
            // Converting by a JSON round trip lets any object whose fields match the target type
            // be converted.
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj), toType);
        }
        
        public T DecodeAs<T>(BufferSegment buffer)
        {
            using StreamReader sr = new StreamReader(new MemoryStream(buffer.Data, buffer.Offset, buffer.Count));
            using JsonTextReader reader = new JsonTextReader(sr);
            var serializer = new JsonSerializer();
            return serializer.Deserialize<T>(reader);
        }
        
        public BufferSegment Encode<T>(T value)
        {
            string src = JsonConvert.SerializeObject(value);

            // Get required byte count
            int byteCount = Encoding.UTF8.GetByteCount(src);
            // One extra byte is reserved for the separator; the pooled array may be larger than
            // requested, so the returned segment's count, not the array length, marks where the
            // message ends.
            var result = BufferPool.Get(byteCount + 1, true);

            Encoding.UTF8.GetBytes(src, 0, src.Length, result, 0);

            // Message separator
            result[byteCount] = 0x1E;
            return new BufferSegment(result, 0, byteCount + 1);
        }
    }
}
