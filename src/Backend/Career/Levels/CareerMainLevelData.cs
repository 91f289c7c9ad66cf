using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using UnityEngine;

namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// A named group of levels, in ascending order of points, shown in its own colour.
    /// </summary>
    public class CareerMainLevelData : CareerLevelBase
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Hex colour, "#RRGGBB" or "#RRGGBBAA".
        /// </summary>
        [DataMember(Name = "color")]
        public string Color { get; set; }

        [DataMember(Name = "sublevels")]
        public List<CareerLevelData> Sublevels { get; set; } = new List<CareerLevelData>();

        /// <summary>
        /// Points at which the main level is reached, those of its first sublevel; 0 without
        /// sublevels.
        /// </summary>
        public int SydenorPoints()
        {
            return Sublevels == null || Sublevels.Count == 0 ? 0 : Sublevels[0].SydenorPoints;
        }

        /// <summary>
        /// White when no valid colour is set.
        /// </summary>
        public UnityEngine.Color GetColor()
        {
            var hex = Color?.TrimStart('#');
            if (hex == null || (hex.Length != 6 && hex.Length != 8)
                || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return UnityEngine.Color.white;
            }

            if (hex.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }

            return new Color32((byte) (value >> 24), (byte) (value >> 16), (byte) (value >> 8), (byte) value);
        }
    }
}
