/*
 * Uses the mobile message view and widens both side margins by the safe-area left offset.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Training.Tutorial
{
    public class TutorialViewMobile : TutorialViewBase
    {
        protected override TutorialMessageViewBase CreateMessage()
        {
            return Create<TutorialMessageViewMobile>(transform);
        }

        protected override float GetMessageMinOffset()
        {
            return base.GetMessageMinOffset() + UIUtils.GetSafeLeftOffset();
        }
    }
}
