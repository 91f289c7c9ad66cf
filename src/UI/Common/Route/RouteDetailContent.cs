/*
 * Builds a route summary block: a name label stacked above a horizontal row that holds a distance
 * entry and a climb entry, each an icon plus text. Initialize creates all of these children once.
 * SetRouteData fills in text formatted for the given unit system. LayoutChildren sets fixed
 * heights and re-trims the two entries so the row fits their current text. SetRouteData relies on
 * Initialize having created the labels first.
 */
using PeldaRia.UI;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Factories;
using Sydenor.Utils;

namespace Sydenor.UI.Common.Route
{
    public class RouteDetailContent : UIRect
    {
        
        private VerticalLayoutGroup layout;
        private HorizontalLayoutGroup routeLengthClimbLayout;
        
        private UIRect routeLengthClimb;

        private UILabel routeNameLabel;
        private UIImageLabel routeLengthLabel;
        private UIImageLabel routeClimbLabel;

        private const string DistanceIconPath = "Images/Icons/icon-dist";
        private const string ClimbIconPath = "Images/Icons/icon-asc";

        protected override void Initialize()
        {
            base.Initialize();
            // Children keep their own heights because childControlHeight is off, which is why
            // LayoutChildren sets the name label and row heights explicitly.
            layout = gameObject.AddComponent<VerticalLayoutGroup>();
            layout.childControlHeight = false;
            layout.spacing = 10;
            
            // Auto-sizing lets a long route name shrink from size 25 down to 14 before the
            // Truncate overflow cuts it off.
            routeNameLabel = LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
            routeNameLabel.name = "routeNameLabel";
            routeNameLabel.EnableAutoSizing = true;
            routeNameLabel.FontSizeMin = 14;
            routeNameLabel.Color = Colors.White;
            routeNameLabel.Alignment = TextAnchor.MiddleLeft;
            routeNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            
            routeLengthClimb = Create<UIRect>(transform, "routeLengthClimb");
            // The row neither stretches nor sizes its children's widths, so each entry's width
            // comes from TrimSize, and entries sit 24 units apart.
            routeLengthClimbLayout = routeLengthClimb.AddComponent<HorizontalLayoutGroup>();
            routeLengthClimbLayout.childForceExpandWidth = false;
            routeLengthClimbLayout.childControlWidth = false;
            routeLengthClimbLayout.spacing = 24;

            routeLengthLabel = ImageLabelFactory.Create(routeLengthClimb.transform, Resources.Load<Sprite>(DistanceIconPath), null, 16, FontTypeFace.Proportional);
            routeLengthLabel.name = "routeLengthLabel";
            routeLengthLabel.Label.Color = Colors.LightGray;
            routeLengthLabel.Label.Alignment = TextAnchor.MiddleLeft;
            // The icon is drawn at half its sprite's native size, so a 32x32 sprite shows as
            // 16x16.
            routeLengthLabel.Image.Size = routeLengthLabel.Image.NativeSize / 2;
            routeLengthLabel.Image.Color = Colors.White;
            routeLengthLabel.Label.Color = Colors.White;

            routeClimbLabel = ImageLabelFactory.Create(routeLengthClimb.transform, Resources.Load<Sprite>(ClimbIconPath), null, 16, FontTypeFace.Proportional);
            routeClimbLabel.name = "routeClimbLabel";
            routeClimbLabel.Label.Color = Colors.LightGray;
            routeClimbLabel.Label.Alignment = TextAnchor.MiddleLeft;
            routeClimbLabel.Image.Size = routeClimbLabel.Image.NativeSize / 2;
            routeClimbLabel.Image.Color = Colors.White;
            routeClimbLabel.Label.Color = Colors.White;
        }

        public void SetRouteData(string name, double length, int upclimb, UnitSystem unitSystem)
        {
            routeNameLabel.Text = name;
            
            // Each entry is checked for destruction before writing, so a call that arrives after
            // teardown skips it instead of touching a destroyed object. TrimSize then shrinks the
            // entry to fit the new text.
            if (!routeLengthLabel.IsDestroyed())
            {
                routeLengthLabel.Text = Units.FormatDistance(length, unitSystem);
                routeLengthLabel.TrimSize();
            }

            if (!routeClimbLabel.IsDestroyed())
            {
                routeClimbLabel.Text = Units.FormatClimb(upclimb, unitSystem);
                routeClimbLabel.TrimSize();
            }
        }

        /// <summary>
        /// Each layout pass reapplies fixed heights: 31 for the name and 15 for the row. It then
        /// re-trims both entries, since their text may have changed.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            routeNameLabel.Height = 31;
            if (routeLengthClimb != null)
            {
                routeLengthClimb.Height = 15;
            }

            if (routeLengthLabel != null)
            {
                routeLengthLabel.TrimSize();
            }

            if (routeClimbLabel != null)
            {
                routeClimbLabel.TrimSize();
            }
        }
    }
}
