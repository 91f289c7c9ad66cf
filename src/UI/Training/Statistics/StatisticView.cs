/*
 * Renders one statistic tile. The tile is a rounded translucent panel holding an image, a title, a
 * large main value, an optional unit badge and an optional secondary value with two captions.
 * Initialize builds the child views once. Set fills them, hides the parts whose inputs are empty,
 * then flags a layout pass. LayoutChildren sizes everything from the cell size of the enclosing
 * GridLayoutGroup, and vertical offsets are fractions of the panel height, so the tile scales with
 * whatever cell the grid gives it.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticView : UIView
    {
        /// <summary>
        /// Badge sizes chosen through BadgeSize in Set. With the 12 corner radius set in
        /// Initialize, the normal size is a circle and the wide size a pill with room for longer
        /// unit text.
        /// </summary>
        private static readonly Vector2 normalBadgeSize = new Vector2(24f, 24f);
        private static readonly Vector2 wideBadgeSize = new Vector2(45f, 24f);
        
        private UIView background;
        private UIImage valueBackground;
        private UIView badge;
        private UILabel badgeLabel;
        private UILabel titleLabel;
        private UILabel mainValueLabel;
        private UILabel secondaryValueLabel;
        private UILabel mainValueTitleLabel;
        private UILabel secondaryValueTitleLabel;

        protected override void Initialize()
        {
            base.Initialize();
            
            // background
            background = Create<UIView>(transform);
            background.BackgroundColor = Colors.Black70;
            background.SetCornerRadius(16f);
            
            // value background
            valueBackground = Create<UIImage>(background.transform);
            
            // badge
            badge = Create<UIView>(transform);
            // Starts at the normal size. Set may switch it to the wide size, and LayoutChildren
            // copies the final size onto badgeLabel.
            badge.Size = normalBadgeSize;
            badge.SetCornerRadius(12f);
            badge.BackgroundColor = Colors.White10;
            
            // badge label
            badgeLabel = LabelFactory.Create(badge.transform, size: 12);
            // Word wrapping is off so the unit text stays on one line inside the fixed 24-high
            // badge.
            badgeLabel.EnableWordWrapping = false;
            badgeLabel.Color = Colors.Gray;
            
            // titles
            titleLabel = LabelFactory.Create(background.transform, 16, Fonts.WorkSansBold);
            titleLabel.Color = Colors.White;
            
            mainValueTitleLabel = LabelFactory.Create(background.transform, 12);
            mainValueTitleLabel.Color = Colors.White50;
            
            // values
            mainValueLabel = LabelFactory.Create(background.transform, 34, Fonts.DriveMonoExtraBold);
            mainValueLabel.Color = Colors.White;

            secondaryValueTitleLabel = LabelFactory.Create(background.transform, 12);
            secondaryValueTitleLabel.Color = Colors.White50;
            
            secondaryValueLabel = LabelFactory.Create(background.transform, 16, Fonts.DriveMonoExtraBold);
                secondaryValueLabel.Color = Colors.White;
        }

        /// <summary>
        /// Fills the tile for one statistic. units, secondaryValue and both captions are optional.
        /// Null or empty units deactivates the badge; otherwise badgeSize picks its width. An empty
        /// secondaryValue deactivates the main caption together with the secondary value and its
        /// caption, so the main caption only appears in the two-value form.
        /// </summary>
        public void Set(
            string backgroundImage, string title,
            string mainValue, string units, BadgeSize badgeSize = BadgeSize.Normal,
            string secondaryValue = null, string mainValueTitle = null, string secondaryValueTitle = null)
        {
            // Resources.Load returns null when no sprite exists at that path, which leaves the
            // value image without a sprite.
            var image = Resources.Load<Sprite>(backgroundImage);
            valueBackground.Sprite = image;
            titleLabel.Text = title;
            mainValueLabel.Text = mainValue;
            badgeLabel.Text = units;

            if (string.IsNullOrEmpty(units))
            {
                badge.Active = false;
            }
            else
            {
                badge.Size = badgeSize == BadgeSize.Normal ? normalBadgeSize : wideBadgeSize;
            }

            if (string.IsNullOrEmpty(secondaryValue))
            {
                mainValueTitleLabel.Active = false;
                secondaryValueLabel.Active = false;
                secondaryValueTitleLabel.Active = false;
            }
            else
            {
                mainValueTitleLabel.Text = mainValueTitle;
                secondaryValueLabel.Text = secondaryValue;
                secondaryValueTitleLabel.Text = secondaryValueTitle;
            }
            
            // Badge size and label texts may have changed, so a new layout pass is requested after
            // every update.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Expects the tile to sit under a GridLayoutGroup; that grid's cell size drives every
            // size computed below.
            var parentGrid = GetComponentInParent<GridLayoutGroup>();
            // Padding is one twenty-fifth of the cell width and is subtracted from both
            // dimensions: a 250 by 200 cell gives padding 10 and a 240 by 190 panel.
            var gridPadding = parentGrid.cellSize.x / 25f;

            // set component sizes based on parent
            background.Size = new Vector2(parentGrid.cellSize.x - gridPadding, parentGrid.cellSize.y - gridPadding);

            // The value image keeps a fixed 72 by 60 size regardless of cell size; the labels
            // below span the full panel width.
            valueBackground.Size = new Vector2(72f, 60f);
            titleLabel.Size = new Vector2(background.Width, 20);
            mainValueTitleLabel.Size = new Vector2(background.Width, 15);
            mainValueLabel.Size = new Vector2(background.Width, 35);
            secondaryValueTitleLabel.Size = new Vector2(background.Width, 15);
            secondaryValueLabel.Size = new Vector2(background.Width, 17);

            // layout components
            background.Layout(0f, 1f, 0f, 1f, 0f, 0f, 0f, 0f);
            valueBackground.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            badge.Layout(1f, 0f, 1f, 0f, 0f, 0f, 0f, 0f);
            badgeLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
            // Done after the badge is laid out, and after Set may have switched between normal and
            // wide size, so the centered label always covers the whole badge.
            badgeLabel.Size = badge.Size;
            
            // Offsets are fractions of the panel height: with a 190-high panel the title sits at
            // about 17.9, the main caption at about 50.1 and the secondary value at about 149.6.
            titleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, background.Height * 0.094f, 0f, 0f);
            mainValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, background.Height * 0.02755f, 0f, 0f);
            secondaryValueLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, background.Height * 0.7874f, 0f, 0f);
            
            mainValueTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, background.Height * 0.26378f, 0f, 0f);
            secondaryValueTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, background.Height * 0.66f, 0f, 0f);
        }

        /// <summary>
        /// Normal maps to the 24 by 24 badge and Wide to the 45 by 24 badge.
        /// </summary>
        public enum BadgeSize
        {
            Normal,
            Wide
        }
    }
}
