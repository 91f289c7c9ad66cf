/*
 * Data contract for one entry of the parts list file that AvatarPartsCacheItemProvider downloads
 * and parses.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class PartDetail
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        
        [DataMember(Name = "category")]
        public string Category { get; set; }
        
        [DataMember(Name = "prefabId")]
        public string PrefabId { get; set; }
        
        /// <summary>
        /// Nullable, so a missing value stays distinguishable from 0.
        /// </summary>
        [DataMember(Name = "legacyId")]
        public int?  LegacyId { get; set; }
        
        [DataMember(Name = "materialIds")]
        public string[] MaterialIds { get; set; }
        
        [DataMember(Name = "compatibleParts")]
        public string[] CompatibleParts { get; set; }
    }
}
