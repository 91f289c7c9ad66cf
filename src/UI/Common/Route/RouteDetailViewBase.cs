/*
 * Abstract base for route detail panels. It holds the controller and the shared buttons, declares
 * the update hooks that subclasses implement, and provides helpers that build download-style,
 * watch and select-route buttons and format download progress.
 */
using UnityEngine;
using UnityEngine.Events;
using PeldaRia.UI;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Factories;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Route.Detail;
using PeldaRia.Utils.Units;
using Sydenor.Utils;

namespace Sydenor.UI.Common.Route
{
    public abstract class RouteDetailViewBase : UIView
    {
        private const string EyeIconPath = "Images/Icons/icon-eye";
        public RouteDetailViewControllerBase Controller { get; protected set; }
        public UIButton DownloadButton { get; protected set; }
        public UIButton WatchButton { get; protected set; }
        public UIButton SelectRouteButton { get; protected set; }
        
        protected UIWaitingIndicatorView waitingIndicator;
        
        public abstract void UpdateView(RouteDetailData route, UnitSystem unitSystem);
        public abstract void UpdateView(RouteInfoData route, UnitSystem unitSystem);
        public abstract void RefreshView();
        public abstract void UpdateDownloadStatus(RouteVideoDownloadStatus status);
        public abstract void UpdateDownloadProgress(float value);
        
        /// <summary>
        /// Subclasses must create waitingIndicator before calling this.
        /// </summary>
        public void SetWaitingIndicator(bool waiting) 
        {
            if (waiting) 
            {
                waitingIndicator.Show();
            }
            else 
            {
                waitingIndicator.Hide();
            }
        }
        
        protected static string FormatDownloadProgress(RouteVideoDownloadProgress progress)
        {
            // Shows the downloaded bytes against the total bytes, each formatted as a memory size.
            return Units.FormatMemory(progress.DownloadedBytes) + " / " + Units.FormatMemory(progress.TotalBytes);
        }

        protected static UIButton CreateButton(string name, Transform transform, string label, string iconPath, UnityAction action, float iconHeight)
        {
            var button = ButtonFactory.CreateWhite25(transform, label, Resources.Load<Sprite>(iconPath), ButtonSize.Small, ButtonStyle.Round);
            button.Image.Height = iconHeight;
            // Keeps the icon's aspect ratio: a 32x64 native sprite at height 16 gets width 8.
            button.Image.Width = iconHeight / button.Image.NativeSize.y * button.Image.NativeSize.x;
            button.name = name;
            button.MinWidth = 0;
            button.SetPreferredWidth();
            button.OnClick.AddListener(action);
            return button;
        }

        protected UIButton CreateWatchButton(string name, Transform transform) 
        {
            return CreateButton(name, transform, I18n.Dashboard.Get("watchOnlineRiders"), EyeIconPath, null, 8.75f);
        }

        protected UIButton CreateSelectRouteButton(string name, Transform transform, string label)
        {
            var button = ButtonFactory.CreateBlue(transform, label);
            button.name = name;
            // The null check lets the button exist before a controller is assigned.
            button.OnClick.AddListener(() => {
                if (Controller != null) 
                {
                    Controller.ChangeRoute();
                }
            });
            return button;
        }
    }
}
