/*
 * Holds the four inset distances of a rectangle and their sum along each axis.
 */
namespace PeldaRia.UI
{
    /// <summary>
    /// Distances kept free inside the four edges of a rectangle.
    /// </summary>
    public struct Insets
    {
        /// <summary>
        /// All four sides zero.
        /// </summary>
        public static readonly Insets zero = new Insets(0f);

        public float left;

        public float top;

        public float right;

        public float bottom;

        public Insets(float all)
            : this(all, all, all, all)
        {
        }

        public Insets(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        /// <summary>
        /// Total horizontal inset: left 4 and right 6 give 10, the width lost inside the rectangle.
        /// </summary>
        public float leftRight => left + right;

        /// <summary>
        /// Total vertical inset, summed the same way as leftRight.
        /// </summary>
        public float topBottom => top + bottom;
    }
}
