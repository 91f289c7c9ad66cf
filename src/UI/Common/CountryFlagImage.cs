using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common
{
    /// <summary>
    /// The flag of a country given by its ISO 3166 code ("CZ", "de"); no code shows no flag.
    /// </summary>
    public class CountryFlagImage : UIImageView
    {
        private const string FlagsPath = "Images/Flags/";

        private string countryCode;

        public string CountryCode
        {
            get => countryCode;
            set
            {
                countryCode = value;
                Sprite = CreateSprite(value);
            }
        }

        /// <summary>
        /// The flag sprite of a country code; null for no code.
        /// </summary>
        public static Sprite CreateSprite(string countryCode)
        {
            return string.IsNullOrEmpty(countryCode) ? null : Resources.Load<Sprite>(FlagsPath + countryCode.ToLowerInvariant());
        }
    }
}
