/*
 * Desktop sizes for the autoscan checklist, plus the desktop card type, supplied to the base
 * screen through overrides.
 */
namespace Sydenor.UI.Login.Segmentation
{
    /// <summary>
    /// Desktop checklist: large header and subtitle, desktop requirement cards.
    /// </summary>
    public class AutoscanCheckScreenDesktop : AutoscanCheckScreenBase
    {
        /// <summary>
        /// One static array returned on every call to GetLayoutVerticalSpaces.
        /// </summary>
        private static readonly int[] VerticalSpaces = { 8, 40, 48 };

        protected override int HeaderFontSize()
        {
            return 48;
        }

        protected override int SubtitleFontSize()
        {
            return 25;
        }

        protected override AutoscanCheckCardBase CreateCheckCard(string name)
        {
            return Create<AutoscanCheckCardDesktop>(transform, name);
        }

        protected override int[] GetLayoutVerticalSpaces()
        {
            return VerticalSpaces;
        }
    }
}
