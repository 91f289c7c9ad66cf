/*
 * Data contract for a preset offered to the user: its texts, an icon string and the parts it
 * applies.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class UserAvatarPresetData
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name="title")]
        public string Title { get; set; }

        [DataMember(Name = "description")] 
        public string Description { get; set; }

        [DataMember(Name = "icon")] 
        public string Icon { get; set; }

        /// <summary>
        /// Starts empty rather than null when a preset is constructed.
        /// </summary>
        [DataMember(Name = "parts")] 
        public List<AvatarPart> Parts { get; set; } = new List<AvatarPart>();
    }
}
