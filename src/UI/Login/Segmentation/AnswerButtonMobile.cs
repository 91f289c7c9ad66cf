/*
 * Supplies mobile sizes to the answer button base: a 60-high row, a 30-square icon and font size
 * 19.
 */
namespace Sydenor.UI.Login.Segmentation
{
    public class AnswerButtonMobile : AnswerButtonBase
    {
        const int ViewHeight = 60;
        const int IconSize = 30;

        protected override int GetViewHeight()
        {
            return ViewHeight;
        }

        protected override int GetFontSize()
        {
            return 19;
        }

        protected override int GetIconSize()
        {
            return IconSize;
        }
    }
}
