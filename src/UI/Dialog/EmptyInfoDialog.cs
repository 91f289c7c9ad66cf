/*
 * Keeps the base dialog's title and description empty through the two overrides and lets callers
 * write the labels directly through TitleText and DescriptionText, each of which flags a new
 * layout so the labels are placed again for their new text.
 */
namespace Sydenor.UI.Dialog
{
    /// <summary>
    /// Info dialog whose texts the caller sets after showing it; both start empty.
    /// </summary>
    public class EmptyInfoDialog : InfoDialog
    {
        public string TitleText
        {
            get => titleTextLabel.Text;
            set
            {
                titleTextLabel.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public string DescriptionText
        {
            get => descriptionLabel.Text;
            set
            {
                descriptionLabel.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        protected override string GetTitleText()
        {
            return string.Empty;
        }

        protected override string GetDescriptionText()
        {
            return string.Empty;
        }
    }
}
