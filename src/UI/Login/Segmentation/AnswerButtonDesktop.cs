/*
 * Supplies desktop sizes to the answer button base: an 80-high row, a 40-square icon and font size
 * 25.
 */
namespace Sydenor.UI.Login.Segmentation
{
    public class AnswerButtonDesktop : AnswerButtonBase
    {
        const int ViewHeight = 80;
        const int IconSize = 40;

        protected override int GetViewHeight()
        {
            return ViewHeight;
        }

        protected override int GetFontSize()
        {
            return 25;
        }

        protected override int GetIconSize()
        {
            return IconSize;
        }
    }
}
