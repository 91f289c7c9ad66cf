/*
 * Sets the desktop nearby riders view to seven rows of 200 by 44 pixels.
 */
using UnityEngine;

namespace Sydenor.UI.Training.NearbyRiders
{
    public class NearbyRidersViewDesktop : NearbyRidersViewBase
    {
        public override int MaxRows => 7;

        protected override Vector2 RowSize => new Vector2(200, 44);
    }
}
