/*
 * Supplies desktop sizes to the check card base: an 80-high row, a 40-square left badge, a
 * 32-square right icon and font size 25.
 */
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public class AutoscanCheckCardDesktop : AutoscanCheckCardBase
    {
        const int ViewHeight = 80;
        const int LeftIconSize = 40;
        const int RightIconSize = 32;

        protected override int GetFontSize()
        {
            return 25;
        }

        protected override int GetViewHeight()
        {
            return ViewHeight;
        }

        protected override Vector2 GetLeftIconSize()
        {
            return new Vector2(LeftIconSize, LeftIconSize);
        }

        protected override Vector2 GetRightIconSize()
        {
            return new Vector2(RightIconSize, RightIconSize);
        }
    }
}
