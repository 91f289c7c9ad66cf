/*
 * Data contract for a selectable part within a category: its texts, a gradient flag and the color
 * strings it allows.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class AvatarCategoryPart
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "colorGradient")]
        public bool ColorGradient { get; set; }

        /// <summary>
        /// Starts as an empty list, so a newly constructed part never has null Colors.
        /// </summary>
        [DataMember(Name = "colors")]
        public List<string> Colors { get; set; } = new List<string>();
    }
}
