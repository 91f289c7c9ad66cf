/*
 * Screen that adds an Image component during initialization and tints it Black90 as a dark
 * backdrop.
 */
using System.Diagnostics.CodeAnalysis;

namespace Sydenor.UI.Common.Screens
{
    [SuppressMessage("Usage", "NotImplementedInterfaceFeatureInspection")]
    public class ScreenWithBackground : BaseScreen
    {
        protected override void Initialize()
        {
            base.Initialize();
            AddComponent<UnityEngine.UI.Image>().color = Colors.Black90;
        }
    }
}
