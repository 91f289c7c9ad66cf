/*
 * Mobile variant of the questionnaire screen that fills its pages with mobile question views and
 * adds nothing else.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Login.Segmentation
{
    public class SegmentationScreenMobile : SegmentationScreenBase
    {
        protected override SegmentationQuestionViewBase CreateQuestionView()
        {
            return Create<SegmentationQuestionViewMobile>();
        }
    }
}
