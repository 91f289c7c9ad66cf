/*
 * A compact variant of the lap card: it is 140 high instead of 186 and uses smaller fonts. After
 * the base layout it places each value again with a smaller offset, then stacks each caption
 * directly above its value by setting the caption's Bottom to the value's Top.
 */
namespace Sydenor.UI.Activity.MultiLap
{
    public class MultiLapResultViewMobile : MultiLapResultViewBase
    {
        protected override int ViewHeight => 140;

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel.FontSize = 19f;

            bestLapValue.FontSize = 19f;
            averageLapValue.FontSize = 19f;

            bestLapLabel.FontSize = 12f;
            averageLapLabel.FontSize = 12f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            bestLapValue.Layout(0f, 1f, 0f, 1f, 15, 0f, 0f, 10f);
            bestLapLabel.Bottom = bestLapValue.Top;

            averageLapValue.Layout(1f, 1f, 1f, 1f, 0f, 0f, 15f, 10f);
            averageLapLabel.Bottom = averageLapValue.Top;
        }
    }
}
