/*
 * Builds a rounded dark-gray career card that shows a player's total points, with variants for
 * desktop, mobile and compact screens. The base view creates the title, the total caption and a
 * yellow points view, sizes the card from the virtual ViewWidth and ViewHeight, and shows ride
 * plus bonus points as one total in Set. The full variants add ride and bonus columns beside the
 * total, and the compact ones position only the total. The mobile variants change only the height.
 * Initialize must run before Set or LayoutChildren, because the child views are created there.
 */
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity.Career{
    public class ActivityCareerViewBase : UIView
    {
        /// <summary>
        /// Read once in Initialize to size the card. Subclasses override this or ViewHeight to
        /// resize the card without changing any other code, as the compact variant does with 214.
        /// </summary>
        protected virtual int ViewWidth => 447;
        
        protected virtual int ViewHeight => 186;

        protected UILabel titleLabel;

        protected UILabel allPointsLabel;

        protected SydenorPointsView allPointsView;

        /// <summary>
        /// The size comes from the virtual properties, so a subclass override is already in effect
        /// when this runs. Subclasses call this first and then add their own children.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ViewWidth, ViewHeight);

            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            titleLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Text = I18n.General.Get("career");
            
            allPointsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            allPointsLabel.name = nameof(allPointsLabel);
            allPointsLabel.Color = Colors.White;
            allPointsLabel.Alignment = TextAnchor.MiddleLeft;
            allPointsLabel.Text = I18n.Other.Get("sydenorCoinsAllTitle");
            
            allPointsView = Create<SydenorPointsView>(transform);
            allPointsView.name = nameof(allPointsView);
            allPointsView.SetColor(Colors.Yellow);
        }

        /// <summary>
        /// The card shows only the sum. For example, 120 ride and 30 bonus points display 150.
        /// </summary>
        public virtual void Set(int ridePoints, int bonusPoints)
        {
            allPointsView.SetPoints(ridePoints + bonusPoints);
        }

        /// <summary>
        /// Only trims each child to its content. Positioning is left to the subclasses, so the base
        /// view alone leaves children where they were created.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            titleLabel.TrimSize();
            allPointsLabel.TrimSize();
            allPointsView.TrimSize();
        }
    }

    /// <summary>
    /// Full-width variant that adds separate ride and bonus columns to the right of the total.
    /// </summary>
    public class ActivityCareerViewDesktop : ActivityCareerViewBase
    {
        private UILabel ridePointsLabel;

        private UILabel bonusPointsLabel;

        private SydenorPointsView ridePointsView;

        private SydenorPointsView bonusPointsView;

        protected override void Initialize()
        {
            base.Initialize();
            
            ridePointsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            ridePointsLabel.name = nameof(ridePointsLabel);
            ridePointsLabel.Color = Colors.White;
            ridePointsLabel.Alignment = TextAnchor.MiddleLeft;
            ridePointsLabel.Text = I18n.Other.Get("sydenorCoinsRideTitle");
            
            ridePointsView = Create<SydenorPointsView>(transform);
            ridePointsView.name = nameof(ridePointsView);
            
            bonusPointsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            bonusPointsLabel.name = nameof(bonusPointsLabel);
            bonusPointsLabel.Color = Colors.White;
            bonusPointsLabel.Alignment = TextAnchor.MiddleLeft;
            bonusPointsLabel.Text = I18n.Other.Get("sydenorCoinsBonusTitle");
            
            bonusPointsView = Create<SydenorPointsView>(transform);
            bonusPointsView.name = nameof(bonusPointsView);
        }

        /// <summary>
        /// The total is set first by the base. With zero bonus the ride figure would equal the
        /// total, so all four breakdown views are hidden and only the total remains. Otherwise they
        /// are shown again and filled, so a later call with a nonzero bonus restores them.
        /// </summary>
        public override void Set(int ridePoints, int bonusPoints)
        {
            base.Set(ridePoints, bonusPoints);
            
            if(bonusPoints == 0)
            {
                ridePointsLabel.Hidden = true;
                ridePointsView.Hidden = true;
                bonusPointsLabel.Hidden = true;
                bonusPointsView.Hidden = true;
                return;
            }
            
            ridePointsLabel.Hidden = false;
            ridePointsView.Hidden = false;
            bonusPointsLabel.Hidden = false;
            bonusPointsView.Hidden = false;
            
            ridePointsView.SetPoints(ridePoints);
            bonusPointsView.SetPoints(bonusPoints);
        }

        /// <summary>
        /// Lays out three columns whose captions share the same bottom offset of 61, at left
        /// margins 15, 166 and 290. Each points view sits 15 below its caption and is left-aligned
        /// with it. The title is placed top-left at margins 15 and 20.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.TrimSize();
            titleLabel.Layout(anchX: 0, anchY: 0, x: 0, y: 0, marginX: 15, marginY: 20);
            
            allPointsLabel.TrimSize();
            allPointsLabel.Layout(anchX: 0, anchY: 1, x: 0, y: 1, marginX: 15, marginY: 0, bottom: 61);
            
            allPointsView.TrimSize();
            allPointsView.Left = allPointsLabel.Left;
            // Placed relative to the caption, so the caption must be laid out before this line.
            allPointsView.Top = allPointsLabel.Bottom + 15;

            ridePointsLabel.TrimSize();
            ridePointsLabel.Layout(anchX: 0, anchY: 1, x: 0, y: 1, marginX: 166, marginY: 0, bottom: 61);
            
            ridePointsView.TrimSize();
            ridePointsView.Left = ridePointsLabel.Left;
            ridePointsView.Top = ridePointsLabel.Bottom + 15;
            
            bonusPointsLabel.TrimSize();
            bonusPointsLabel.Layout(anchX: 0, anchY: 1, x: 0, y: 1, marginX: 290, marginY: 0, bottom: 61);
            
            bonusPointsView.TrimSize();
            bonusPointsView.Left = bonusPointsLabel.Left;
            bonusPointsView.Top = bonusPointsLabel.Bottom + 15;
        }
    }

    /// <summary>
    /// Narrow variant with the total only. It inherits the base Set, so the ride and bonus values
    /// are summed but not shown separately.
    /// </summary>
    public class ActivityCareerViewDesktopCompact : ActivityCareerViewBase
    {
        protected override int ViewWidth => 214;
        
        /// <summary>
        /// Uses the base trim and then pins the total caption 62 above the bottom and the points
        /// view 20 above the bottom, both at left margin 15.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Layout(anchX: 0, anchY: 0, x: 0, y: 0, marginX: 15, marginY: 20);
            allPointsLabel.Layout(anchX: 0, anchY: 1, x: 0, y: 1, marginX: 15, marginY: 0, bottom: 62);
            allPointsView.Layout(anchX: 0, anchY: 1, x: 0, y: 1, marginX: 15, marginY: 0, bottom: 20);
        }
    }

    /// <summary>
    /// Same columns and layout as the desktop view. Only the card height changes, to 140.
    /// </summary>
    public class ActivityCareerViewMobile : ActivityCareerViewDesktop
    {
        protected override int ViewHeight => 140;
    }
    
    public class ActivityCareerViewMobileCompact : ActivityCareerViewDesktopCompact
    {
        protected override int ViewHeight => 140;
    }
}
