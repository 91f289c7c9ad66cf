/*
 * Sets the mobile nearby riders view to five rows, keeping desktop's 200 by 44 pixel row size.
 */
using UnityEngine;

namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersViewMobile : NearbyRidersViewBase
    {
        public override int MaxRows => 5;

        protected override Vector2 RowSize => new Vector2(200, 44);
    }
}
