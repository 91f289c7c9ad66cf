// Stand-in for the Unity engine's JsonUtility: reads JSON with Newtonsoft.Json under Unity's rules (public fields and [SerializeField] fields; no properties).
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            // Newtonsoft also fills dictionaries and reads a top-level JSON array, neither of
            // which Unity's JsonUtility supports.
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        // Unity serializes instance fields that are public or marked [SerializeField], unless
        // marked [NonSerialized]; properties are never serialized.
        private sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            continue;
                        }
                        // A field whose type is a custom class lacking [Serializable] is still
                        // read here, while Unity skips such fields.
                        if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
                        {
                            members.Add(field);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }
    }
}
