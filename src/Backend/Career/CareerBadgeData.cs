/*
 * Data contract for one career badge, serialized under the names id, title and url.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Career
{
    [Serializable]
    public class CareerBadgeData
    {
        [DataMember(Name = "id")]
        public string Id;

        [DataMember(Name = "title")]
        public string Title;

        [DataMember(Name = "url")]
        public string Url;
    }
}
