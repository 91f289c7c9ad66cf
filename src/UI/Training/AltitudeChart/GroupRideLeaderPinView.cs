using Sydenor.UI.Common.AltitudeChart;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    /// <summary>
    /// The pin of the group ride's leader on the altitude chart: the leader icon in the leader's
    /// colour.
    /// </summary>
    public class GroupRideLeaderPinView : RiderPinViewBase
    {
        private const string LeaderIcon = "Images/AltitudeChart/pin-leader";

        protected override void Initialize()
        {
            base.Initialize();

            icon.Sprite = Resources.Load<Sprite>(LeaderIcon);
            SetIconContent(Colors.White);
        }

        public void SetColor(Color color)
        {
            Color = color;
        }
    }
}
