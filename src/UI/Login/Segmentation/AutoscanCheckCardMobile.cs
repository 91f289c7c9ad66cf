/*
 * Supplies mobile sizes to the check card base: a 60-high row, a 32-square left badge, a 24-square
 * right icon and font size 19.
 */
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public class AutoscanCheckCardMobile : AutoscanCheckCardBase
    {
        const int ViewHeight = 60;
        const int LeftIconSize = 32;
        const int RightIconSize = 24;

        protected override int GetFontSize()
        {
            return 19;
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
