/*
 * Draws a fixed row of five star icons for a rating value. The first rating stars get the fill
 * sprite and color, and the rest get the base ones. Initialize creates the five UIImage children
 * once, and every other method reaches them through GetIcon by child index, so those stars must
 * stay the first five children in order. The size, spacing and color setters update the existing
 * icons or flag a relayout, and LayoutChildren then places the stars left to right.
 */
using System;
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class RatingView : UIRect
    {
        private const string BaseIconPath = "Images/Workouts/Icons/icon-star-base";
        private const string FillIconPath = "Images/Workouts/Icons/icon-star-filled";

        /// <summary>
        /// Sets how many children Initialize creates; it is protected so subclasses loop over the
        /// same star count.
        /// </summary>
        protected const int MaxRating = 5;
        private const int DefaultIconSize = 16;
        private const int DefaultSpacing = 0;

        private Sprite baseSprite;
        private Sprite fillSprite;

        private Color baseColor = Colors.Workouts.Light;
        private Color fillColor = Colors.Workouts.Jonquil;

        private Vector2 iconSize = new Vector2(DefaultIconSize, DefaultIconSize);

        public Vector2 IconSize
        {
            set
            {
                iconSize = value;
                UpdateIconSize();
            }
            get
            {
                return iconSize;
            }
        }

        private int spacing;

        public int Spacing
        {
            set
            {
                spacing = value;
                // Only flags a relayout; the view's own size does not change until TrimSize is
                // called again.
                NeedsLayoutChildren = true;
            }
            get
            {
                return spacing;
            }
        }

        public Color BaseColor
        {
            set
            {
                baseColor = value;
                SetColors();
            }
            get
            {
                return baseColor;
            }
        }

        public Color FillColor
        {
            set
            {
                fillColor = value;
                SetColors();
            }
            get
            {
                return fillColor;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            baseSprite = Resources.Load<Sprite>(BaseIconPath);
            fillSprite = Resources.Load<Sprite>(FillIconPath);
            
            // Every star starts empty, so SetRating must be called before any is filled.
            for(int i = 0; i < MaxRating; i++)
            {
                var icon = UIImage.Create<UIImage>(transform);
                icon.Sprite = baseSprite;
                icon.Color = baseColor;
                icon.Size = IconSize;
            }
        }

        public void SetRating(int rating)
        {
            // Only the upper bound is checked: zero or a negative rating leaves all five stars
            // empty, because no index is below it.
            if (rating > MaxRating)
            {
                throw new ArgumentOutOfRangeException("rating");
            }

            for(int i = 0; i < MaxRating; i++)
            {
                var icon = GetIcon(i);
                // With rating 3, indices 0 to 2 get the fill sprite and color and indices 3 and 4
                // get the base ones.
                icon.Sprite = i < rating ? fillSprite : baseSprite;
                icon.Color = i < rating ? fillColor : baseColor;
            }
        }

        /// <summary>
        /// Sizes the view to fit the row exactly. For example, 16-pixel icons with spacing 4 give
        /// width 16*5+4*4 = 96 and height 16; with the default spacing 0 the width is 80.
        /// </summary>
        public void TrimSize()
        {
            Height = IconSize.y;
            Width = IconSize.x * MaxRating + Spacing * (MaxRating - 1);
        }

        private void UpdateIconSize()
        {
            for(int i = 0; i < MaxRating; i++)
            {
                GetIcon(i).Size = IconSize;
            }
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var x = 0f;
            for(int i = 0; i < MaxRating; i++)
            {
                var icon = GetIcon(i);
                icon.Left = x;
                // Each star starts at the previous star's right edge plus Spacing, so positions
                // follow each icon's current Size.
                x = icon.Right + Spacing;
            }
        }

        private void SetColors()
        {
            for(int i = 0; i < MaxRating; i++)
            {
                var icon = GetIcon(i);
                // The filled state is not stored separately but read back from the sprite
                // SetRating assigned, so recoloring keeps the current rating.
                if (icon.Sprite == baseSprite)
                {
                    icon.Color = BaseColor;
                }
                else
                {
                    icon.Color = FillColor;
                }
            }
        }

        protected UIImage GetIcon(int index)
        {
            // Returns the star at that child position, which relies on Initialize having created
            // the stars before any other child.
            return transform.GetChild(index).GetComponent<UIImage>();
        }
    }
}
