/*
 * Data contract for one avatar category, mapped from the JSON fields id, categoryType and title.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarCategory
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "categoryType")]
        public string CategoryType { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }
    }
}
