/*
 * A user's avatar as the API returns it: a user color and the parts in use, read from the
 * usedParts field.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Avatar.Model
{
    public class UserAvatarSetup
    {
        /// <summary>
        /// Parts starts empty, so a search by part Id, as in UpdateUserAvatarPartAsync, needs no
        /// null check on a new setup.
        /// </summary>
        public UserAvatarSetup()
        {
            Parts = new List<AvatarPart>();
        }
        
        [DataMember(Name = "userColor")]
        public string UserColor { get; set; }
        
        [DataMember(Name = "usedParts")]
        public List<AvatarPart> Parts { get; set; }
    }
}
