/*
 * Mobile sizes for the autoscan checklist, plus the mobile card type, supplied to the base screen
 * through overrides.
 */
namespace Sydenor.UI.Login.Segmentation
{
    /// <summary>
    /// Mobile checklist: smaller header and subtitle, mobile requirement cards, tighter spacing.
    /// </summary>
    public class AutoscanCheckScreenMobile : AutoscanCheckScreenBase
    {
        /// <summary>
        /// Mobile spacings, smaller than the desktop ones (8, 40, 48).
        /// </summary>
        private static readonly int[] VerticalSpaces = { 4, 24, 24 };

        protected override int HeaderFontSize()
        {
            return 32;
        }

        protected override int SubtitleFontSize()
        {
            return 19;
        }

        protected override AutoscanCheckCardBase CreateCheckCard(string name)
        {
            return Create<AutoscanCheckCardMobile>(transform, name);
        }

        protected override int[] GetLayoutVerticalSpaces()
        {
            return VerticalSpaces;
        }
    }
}
