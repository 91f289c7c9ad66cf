/*
 * A Json.NET converter that reads and writes VectorData as a three-number array instead of an
 * object with named fields.
 */
using System;
using Newtonsoft.Json;

namespace PeldaRia.Maths
{
    /// <summary>
    /// Reads and writes a VectorData as the compact array [x, y, z] that AR data files use.
    /// </summary>
    public class VectorDataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(VectorData);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The array is read as floats. Null or fewer than three numbers throw with the JSON
            // path, and extra numbers are ignored: [1, 2] fails, while [1, 2, 3, 4] gives x = 1, y
            // = 2, z = 3.
            var values = serializer.Deserialize<float[]>(reader);
            if (values == null || values.Length < 3)
            {
                throw new JsonSerializationException("A vector needs three numbers, path: " + reader.Path);
            }

            return new VectorData { x = values[0], y = values[1], z = values[2] };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // CanConvert limits this converter to VectorData, so the value Json.NET passes here is
            // one.
            var vector = (VectorData) value;
            writer.WriteStartArray();
            writer.WriteValue(vector.x);
            writer.WriteValue(vector.y);
            writer.WriteValue(vector.z);
            writer.WriteEndArray();
        }
    }
}
