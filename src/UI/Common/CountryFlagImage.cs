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
                Sprite = string.IsNullOrEmpty(value) ? null : Resources.Load<Sprite>(FlagsPath + value.ToLowerInvariant());
            }
        }
    }
}
