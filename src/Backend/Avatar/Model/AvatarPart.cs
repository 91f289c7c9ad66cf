/*
 * One part worn by a user: its id, its category and its color string, using the API's field names.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarPart
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "category")]
        public string Category { get; set; }

        [DataMember(Name = "color")]
        public string Color { get; set; }
    }
}
