/*
 * Extension that turns a hex color string into a Unity Color by way of ColorUtils.FromHex.
 */
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.Backend.Avatar.Model
{
    public static class AvatarColorExtension
    {
        public static Color ToUnityColor(this string hexColor)
        {
            return ColorUtils.FromHex(hexColor);
        }
    }
}
