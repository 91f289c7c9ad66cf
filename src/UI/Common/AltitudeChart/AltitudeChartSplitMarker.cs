using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.AltitudeChart
{
    /// <summary>
    /// The mark of a time-trial split on the altitude profile.
    /// </summary>
    public class AltitudeChartSplitMarker : UIImage
    {
        private const string MarkerSprite = "Images/AltitudeChart/split-marker";

        protected override void Initialize()
        {
            base.Initialize();

            Sprite = Resources.Load<Sprite>(MarkerSprite);
            Size = new Vector2(10f, 10f);
        }
    }
}
