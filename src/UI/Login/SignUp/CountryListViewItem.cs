/*
 * One row of the country list: a white bold country name on the left and a right-pointing arrow on
 * the right, at the fixed height of 45 that the data source reports for every row.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp {

    public class CountryListViewItem : UIListViewItem {

        private const int Inset = 22;
        public const int ViewHeight = 45;

        private UILabel countryNameLabel;

        private UIImage arrow;

        #region UIListViewItem

        protected override void Initialize()
        {
            base.Initialize();

            countryNameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            countryNameLabel.Color = Colors.White;
            countryNameLabel.Alignment = TextAnchor.MiddleLeft;
            countryNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            countryNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;

            arrow = UIRect.Create<UIImage>(transform);
            arrow.Sprite = Resources.Load<Sprite>("Images/Icons/arrow-right");
            arrow.Size = new Vector2(11, 22);
        }
        #endregion

        public void SetCountryName(string country)
        {
            countryNameLabel.Text = country;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The width leaves the 22 inset on both sides, plus the arrow width and 5 more.
            // Example: a 400-wide row with the 11-wide arrow gives 400 - 44 - 11 - 5 = 340.
            countryNameLabel.Size = new Vector2(Width - Inset*2 - arrow.Width -5, 23);
            countryNameLabel.Layout( 0, 0.5f, 0, 0.5f, 22, 0, 0, 0);
            arrow.Layout(1, 0.5f, 1, 0.5f, 0, 0, 22, 0);
        }


    }
}
