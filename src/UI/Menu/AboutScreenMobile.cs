/*
 * Mobile variant of the About screen: it uses the mobile title view and fixed pixel sizes rounded
 * to whole numbers. The top frames grow to fit their taller column but never shrink below a
 * minimum height.
 */
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu
{
    public class AboutScreenMobile : AboutScreenBase
    {
        /// <summary>
        /// The height of the frame at the beginning of the content, containing the logo, version and information about SYDENOR.
        /// </summary>
        private const int MinTopFrameHeight = 300;

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewMobile>(transform);
        }

        /// <summary>
        /// Each value is rounded to an int, e.g. 9.84 gives 10, 19.68 gives 20 and 13.12 gives 13.
        /// </summary>
        protected override void SetupSizes()
        {
            halfSpacing = Mathf.RoundToInt(9.84f);
            spacing = Mathf.RoundToInt(19.68f);
            viewTitleSize = Mathf.RoundToInt(20.5f);
            regularSize = Mathf.RoundToInt(13.12f);
            largeSize = Mathf.RoundToInt(15.58f);
            sp8 = Mathf.RoundToInt(6.56f);
            sp16 = Mathf.RoundToInt(13.12f);
            sp22 = Mathf.RoundToInt(18.04f);
            sp24 = Mathf.RoundToInt(19.68f);
            sp32 = Mathf.RoundToInt(26.24f);
            sp40 = Mathf.RoundToInt(32.8f);
            sp112 = Mathf.RoundToInt(91.84f);
            TopFramesWidth = Mathf.RoundToInt(344.4f);
            TopFramesHeight = MinTopFrameHeight;
            BottomFrameHeight = 32;
            // TopFramesWidth is already the int 344 here, so 344 - 22.96 = 321.04 rounds to 321.
            contentWidth = Mathf.RoundToInt(TopFramesWidth - 22.96f);
        }

        protected override void LayoutHeader()
        {
            title.Size = new Vector2(Width, 32f);
            title.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);
            // The logo is anchored at top centre and sits sp40 (33) below the title's bottom edge.
            logo.Layout(0.5f, 0f, 0.5f, 0f, 0f, title.Bottom + sp40, 0f, 0f);
        }

        protected override void UpdateBackgroundColumnsHeight(int leftHeight, int rightHeight)
        {
            // For example, columns of 250 and 280 give max(250, 280, 300) = 300, plus spacing
            // twice (20 + 20) gives 340; both backgrounds get that height, so the two sides line
            // up.
            float height = Mathf.Max(leftHeight, rightHeight, MinTopFrameHeight);
            TopFramesHeight = Mathf.RoundToInt(height + spacing + spacing);

            mainInfoBackgroundLeft.Size = new Vector2(TopFramesWidth, TopFramesHeight);
            mainInfoBackgroundRight.Size = new Vector2(TopFramesWidth, TopFramesHeight);
        }
    }
}
