/*
 * Bundles the anchors, position, margins and right and bottom values given to a layout call, so
 * they can be stored and passed as one value.
 */
namespace PeldaRia.UI
{
    /// <summary>
    /// The arguments of UIRect.Layout kept together, in its order.
    /// </summary>
    public struct LayoutParams
    {
        public float AnchX;

        public float AnchY;

        public float X;

        public float Y;

        public float MarginX;

        public float MarginY;

        public float Right;

        public float Bottom;

        /// <summary>
        /// Only the anchors and the position are required; the margins, right and bottom default to
        /// zero.
        /// </summary>
        public LayoutParams(float anchX, float anchY, float x, float y, float marginX = 0f, float marginY = 0f, float right = 0f, float bottom = 0f)
        {
            AnchX = anchX;
            AnchY = anchY;
            X = x;
            Y = y;
            MarginX = marginX;
            MarginY = marginY;
            Right = right;
            Bottom = bottom;
        }
    }
}
