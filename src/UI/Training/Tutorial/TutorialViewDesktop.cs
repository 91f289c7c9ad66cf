/*
 * Supplies the desktop message view for the base tutorial view's single message.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Training.Tutorial
{
    public class TutorialViewDesktop : TutorialViewBase
    {
        protected override TutorialMessageViewBase CreateMessage()
        {
            return Create<TutorialMessageViewDesktop>(transform);
        }
    }
}
