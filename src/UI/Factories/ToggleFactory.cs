using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes switches (a rounded track with a sliding handle, styled by UISwitch itself).
    /// </summary>
    public static class ToggleFactory
    {
        public static UISwitch CreateSwitch(Transform parent, string name)
        {
            return UIRect.Create<UISwitch>(parent, name);
        }
    }
}
