/*
 * Desktop recommended routes: each card is a page in a rounded, masked page view, with arrow
 * buttons on its sides and a page indicator in the strip below. SetRecommendedRoutes rebuilds all
 * pages, sets the indicator's page count and hides the arrows when there is at most one page.
 * Scrolling keeps the indicator's current page in step, and RefreshView updates each card's
 * progress without rebuilding.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.UI.Common;
using PeldaRia.UI;
using PeldaRia.UI.PageView;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public class RecommendedRoutesViewDesktop : RecommendedRoutesViewBase
    {
        private const string PreviousButtonIcon = "Images/Icons/arrow-left"; 
        private const string NextButtonIcon = "Images/Icons/arrow-right"; 
        
        public UIPageView PageView { get; private set; }

        public UIButton PreviousButton { get; private set; }
        public UIButton NextButton { get; private set; }
        
        private UIPageControl pageControl;

        protected override void Initialize()
        {
            base.Initialize();
            
            PageView = Create<UIPageView>( transform, "PageView" );
            PageView.SetCornerRadius( 16 );
            PageView.MaskChildren = true;
            // Scroll changes drive OnPageViewScroll, which keeps pageControl on the visible page.
            PageView.OnValueChanged.AddListener( OnPageViewScroll );
            
            pageControl = Create<UIPageControl>( transform );

            PreviousButton = Create<UIButton>( PageView.transform, name: "PreviousButton" );
            PreviousButton.AddComponent<MouseOverPointer>();
            PreviousButton.BackgroundColor = Colors.Clear;
            PreviousButton.Image.Size = new Vector2( 24,48 );
            // The button is 1.5 times the icon, 36 by 72 for the 24 by 48 icon, so the clickable
            // area is larger than the arrow.
            PreviousButton.Size = PreviousButton.Image.Size * 1.5f;
            PreviousButton.Image.Sprite = Resources.Load<Sprite>( PreviousButtonIcon );
            PreviousButton.Image.Color = Colors.White25;
            PreviousButton.CornerRadius = Vector4.one * 10;
            PreviousButton.OnClick.AddListener( PageView.ShowPreviousPage );
            
            NextButton = Create<UIButton>( PageView.transform, name: "NextButton" );
            NextButton.AddComponent<MouseOverPointer>();
            NextButton.BackgroundColor = Colors.Clear;
            NextButton.Image.Size = new Vector2(24, 48 );
            NextButton.Size = NextButton.Image.Size * 1.5f;
            NextButton.Image.Sprite = Resources.Load<Sprite>( NextButtonIcon );
            NextButton.Image.Color = Colors.White25;
            NextButton.CornerRadius = Vector4.one * 10;
            NextButton.OnClick.AddListener( PageView.ShowNextPage );
        }

        public override void SetRecommendedRoutes( List<RouteRecommendationData> routes )
        {
            // Old pages are removed first, so each call replaces the cards rather than appending
            // to them.
            PageView.RemoveAllPages( true );
            
            foreach( var recommendation in routes )
            {
                var recommendedView = CreateAndSetRecommendedRouteView( recommendation );
                
                if( recommendedView == null )
                    continue;

                PageView.AddPage( recommendedView );
            }
            
            // The count comes from the page view after null cards were skipped, so it can be lower
            // than routes.Count.
            pageControl.PageCount = PageView.PageCount;

            // With 0 or 1 page there is nothing to step through, so both arrows are hidden.
            var hidePageButtons = PageView.PageCount <= 1; 
            PreviousButton.Hidden = hidePageButtons;
            NextButton.Hidden = hidePageButtons;
            
            NeedsLayoutChildren = true;
            DataChanged?.Invoke();
        }

        private void OnPageViewScroll( Vector2 v )
        {
            // When the page view reports -1 the indicator keeps its last page instead of being set
            // out of range.
            if( PageView.CurrentPage != -1 )
            {
                pageControl.CurrentPage = PageView.CurrentPage;
            }
        }

        public override void RefreshView()
        {
            for( var i = 0; i < PageView.PageCount; i++ )
            {
                // Pages that are not route cards are skipped.
                var view = PageView.GetPage( i ) as RecommendedRouteViewBase;
                if( view == null )
                    continue;

                view.RefreshProgress( Controller.GetRouteProgress( view.RouteId ) );
            }
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            PageView.Width = Width;
            // The bottom 32 is kept for the page control, whose height below works out to Height -
            // PageView.Height, which is 32.
            PageView.Height = Height - 32;
            PageView.Layout( 0.5f, 0, 0.5f, 0 );
            
            pageControl.Width = Width;
            pageControl.Height = Height - PageView.Height;
            pageControl.Layout( 0.5f, 0.5f, 0.5f, 0.5f, 0, PageView.Bottom );
            
            PreviousButton.Layout( 0, 0.5f, 0, 0.5f, marginX: 10 );
            NextButton.Layout( 1, 0.5f, 1, 0.5f, right: 10 );
        }
    }
}
