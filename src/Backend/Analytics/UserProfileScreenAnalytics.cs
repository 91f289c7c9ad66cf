using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.Backend.Analytics
{
    /// <summary>
    /// The user_profile_screen event: how many times each profile value was edited, and the last
    /// chosen skin colour.
    /// </summary>
    public class UserProfileScreenAnalytics : ScreenAnalytics
    {
        public UserProfileScreenAnalytics() : base("user_profile_screen")
        {
        }

        public void WeightEdits() => Count("weight_edits");

        public void FtpEdits() => Count("ftp_edits");

        public void GenderEdits() => Count("gender_edits");

        public void SkinColorEdits() => Count("skin_color_edits");

        public void SkinColor(Color color) => Value("skin_color", ColorUtils.ToHexRGB(color));

        public void JerseyEdits() => Count("jersey_edits");

        public void Jersey(string name) => Value("jersey", name);
    }
}
