/*
 * Describes one AR jersey and derives from its fields whether a gender may wear it, whether it
 * counts as a career jersey, and the URL and key used to fetch it.
 */
using Sydenor.Backend.User;
using System;
using Sydenor.Backend.Platform;

namespace Sydenor.Backend.AR
{
    public class ARJerseyData
    {
        public const int FirstNewCareerJerseyId = 200;
        public int Id;
        public string TextureUrl;
        public string ImageUrl;
        public string Name;
        public int CareerLevel;
        public bool Career
        {
            get
            {
                // A negative CareerLevel marks a non-career jersey; zero counts as career.
                return CareerLevel >= 0;
            }
        }
        public bool Locked;
        public int GenderMask;

        public bool IsAvailableForGender(UserGender gender)
        {
            // Bit n of GenderMask allows the gender whose enum value is n; e.g. gender 1 with mask
            // 2 gives 2 & 2 > 0, so true.
            return (GenderMask & (1 << (int)gender)) > 0;
        }

        public string GetUrl()
        {
            return TextureUrl + "_male_" + PlatformMethods.GetPlatform().ToLower();
        }

        public string GetKey()
        {
            return string.Format("{0}", Id);
        }

        public bool IsNewCareerJersey()
        {
            return Id >= FirstNewCareerJerseyId && Career;
        }
    }

}
