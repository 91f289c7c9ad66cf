// Stand-in for fastJSON's JSON: hands on to Newtonsoft.Json. Writes public fields and properties
// (read-only ones only when asked, [XmlIgnore] ones never) under their [DataMember] names, enums by name; Parse gives plain
// dictionaries, lists, strings, longs, doubles, bools and nulls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace fastJSON
{
    public static class JSON
    {
        public static JSONParameters Parameters = new JSONParameters();

        private sealed class MemberResolver : DefaultContractResolver
        {
            private readonly bool showReadOnly;

            public MemberResolver(bool showReadOnly)
            {
                this.showReadOnly = showReadOnly;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
                return objectType.GetFields(flags).Cast<MemberInfo>()
                    .Concat(objectType.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0))
                    .Where(m => m.GetCustomAttribute<XmlIgnoreAttribute>() == null)
                    .ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                string dataMemberName = member.GetCustomAttribute<System.Runtime.Serialization.DataMemberAttribute>()?.Name;
                if (dataMemberName != null)
                {
                    property.PropertyName = dataMemberName;
                }
                if (member is PropertyInfo info && !info.CanWrite && !showReadOnly)
                {
                    property.Ignored = true;
                }
                return property;
            }
        }

        public static string ToJSON(object obj)
        {
            return ToJSON(obj, Parameters);
        }

        /// <summary>
        /// Unlike fastJSON, which by default writes $type metadata so ToObject can rebuild derived
        /// types, this stub never writes type information, so ToObject builds only the declared
        /// types.
        /// </summary>
        public static string ToJSON(object obj, JSONParameters param)
        {
            return JsonConvert.SerializeObject(obj, Formatting.None, Settings(param));
        }

        public static string ToNiceJSON(object obj, JSONParameters param)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented, Settings(param));
        }

        public static T ToObject<T>(string json)
        {
            return ToObject<T>(json, Parameters);
        }

        public static T ToObject<T>(string json, JSONParameters param)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings(param));
        }

        public static T DeepCopy<T>(T obj)
        {
            return ToObject<T>(ToJSON(obj));
        }

        public static object Parse(string json)
        {
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return Plain(JToken.ReadFrom(reader));
            }
        }

        private static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dictionary = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        dictionary[property.Name] = Plain(property.Value);
                    }
                    return dictionary;
                case JTokenType.Array:
                    return token.Select(Plain).ToList();
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return token.ToString();
            }
        }

        private static JsonSerializerSettings Settings(JSONParameters param)
        {
            string format = param.DateTimeMilliseconds ? "yyyy-MM-ddTHH:mm:ss.fff" : "yyyy-MM-ddTHH:mm:ss";
            return new JsonSerializerSettings
            {
                ContractResolver = new MemberResolver(param.ShowReadOnlyProperties),
                NullValueHandling = param.SerializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore,
                StringEscapeHandling = param.UseEscapedUnicode ? StringEscapeHandling.EscapeNonAscii : StringEscapeHandling.Default,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Converters =
                {
                    new StringEnumConverter(),
                    new IsoDateTimeConverter
                    {
                        DateTimeFormat = param.UseUTCDateTime ? format + "Z" : format,
                        DateTimeStyles = param.UseUTCDateTime
                            ? System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal
                            : System.Globalization.DateTimeStyles.AssumeLocal
                    }
                }
            };
        }
    }
}
