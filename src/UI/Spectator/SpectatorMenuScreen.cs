/*
 * Builds the spectator menu. The top row holds video and map buttons, the middle row a riders
 * toggle, and the bottom row settings and quit. In Lorvavo builds, settings and quit move to the
 * middle row and Bluetooth and volume buttons take the bottom row. Most buttons forward clicks to
 * nullable Action properties set by the owner, while settings calls the controller directly. A
 * splits toggle is added only when CreateSplitsButton is called. CreateNavigationMap wires the
 * directional focus graph and adapts it to hidden video or map buttons and to a missing splits
 * button.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Menu;
using Sydenor.UI.Menu.Settings;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Spectator
{
    public class SpectatorMenuScreen : MenuScreenBase<SpectatorMenuScreenController>
    {
        public MenuButtonView VideoButton { get; private set; }
        public MenuButtonView MapButton { get; private set; }
        public MenuToggleButtonView RidersButton { get; private set; }
        public MenuToggleButtonView SplitsButton { get; private set; }
        public MenuButtonView SettingsButton { get; private set; }
        public MenuButtonView EndWatchButton { get; private set; }
        public MenuButtonView Bt { get; private set; }
        public MenuButtonView Volume { get; private set; }

        /// <summary>
        /// Each callback may be left null. The button lambdas invoke it with ?., so an unset
        /// callback makes the click do nothing.
        /// </summary>
        [CanBeNull] public Action VideoButtonClicked { get; set; }
        [CanBeNull] public Action MapButtonClicked { get; set; }
        [CanBeNull] public Action RidersButtonClicked { get; set; }
        [CanBeNull] public Action SplitsButtonClicked { get; set; }
        [CanBeNull] public Action EndWatchButtonClicked { get; set; }
        
        protected override void Awake()
        {
            base.Awake();
            
            // Initialize reads Controller for BuildConfig, SelectedSportProfile and ShowSettings,
            // so it must be assigned before Initialize runs.
            Controller = AddComponent<SpectatorMenuScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            CloseOnEscape = true;
            
            var topRowTransform = topRow.transform;
            
            VideoButton = Create<MenuButtonView>(topRowTransform, nameof(VideoButton));
            VideoButton.SetButtonLabel(I18n.Other.Get("menuVideo"));
            VideoButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconVideo)));
            // The lambda reads VideoButtonClicked at click time, so assigning the callback after
            // Initialize still takes effect.
            VideoButton.ButtonClickAction = () => { VideoButtonClicked?.Invoke(); };
            
            MapButton = Create<MenuButtonView>(topRowTransform, nameof(MapButton));
            MapButton.SetButtonLabel(I18n.Other.Get("menuMap"));
            MapButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconMap)));
            MapButton.ButtonClickAction = () => { MapButtonClicked?.Invoke(); };

            var middleRowTransform = middleRow.transform;
            
            RidersButton = Create<MenuToggleButtonView>(middleRowTransform, nameof(RidersButton));
            RidersButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconFindRider)));
            RidersButton.ButtonClickAction = () => { RidersButtonClicked?.Invoke(); };

            var bottomRowTransform = bottomRow.transform;
            
            SettingsButton = Create<MenuButtonView>(bottomRowTransform, nameof(SettingsButton));
            SettingsButton.SetButtonLabel(I18n.Other.Get("menuSettings"));
            SettingsButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconSettings)));
            SettingsButton.ButtonClickAction = Controller.ShowSettings;

            EndWatchButton = Create<MenuButtonView>(bottomRowTransform, nameof(EndWatchButton));
            EndWatchButton.SetButtonLabel(I18n.Other.Get("menuQuit"));
            EndWatchButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconEndRide)));
            EndWatchButton.ButtonClickAction = () => { EndWatchButtonClicked?.Invoke(); };

            // In this branch Bt and Volume are created. Otherwise both stay null.
            if (Controller.BuildConfig.IsLorvavoApp)
            {
                SettingsButton.Parent = middleRowTransform;
                EndWatchButton.Parent = middleRowTransform;

                Bt = Create<MenuButtonView>(bottomRowTransform, nameof(Bt));
                Bt.Button.name = "BtButtonView";
                Bt.SetButtonLabel(I18n.Other.Get("menuLorvavoBluetooth"));
                Bt.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconTgBt)));
                Bt.ButtonClickAction = MenuScreenControllerBase.Bt;

                Volume = Create<MenuButtonView>(bottomRowTransform, nameof(Volume));
                Volume.Button.name = "VolumeButtonView";
                Volume.SetButtonLabel(I18n.Other.Get("menuLorvavoVolume"));
                Volume.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconTgVolume)));
                Volume.ButtonClickAction = MenuScreenControllerBase.Volume;
            }

            // Only Cycling and Running get a label. Any other profile throws and aborts the rest
            // of Initialize.
            switch (Controller.SelectedSportProfile)
            {
                case SportProfile.Cycling:
                    RidersButton.SetButtonLabel(I18n.Other.Get("menuRiders"));
                    break;

                case SportProfile.Running:
                    RidersButton.SetButtonLabel(I18n.Other.Get("menuRunners"));
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// SplitsButton stays null until this is called. The navigation refresh afterwards makes
        /// the new button reachable.
        /// </summary>
        public void CreateSplitsButton()
        {
            SplitsButton = Create<MenuToggleButtonView>(middleRow.transform, nameof(SplitsButton));
            SplitsButton.SetButtonLabel(I18n.Other.Get("menuSplits"));
            SplitsButton.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconSplits)));
            SplitsButton.ButtonClickAction = () => { SplitsButtonClicked?.Invoke(); };
            
            UpdateNavigation();
        }
        
        protected override void CreateNavigationMap()
        {
            base.CreateNavigationMap();

            var closeButton = Navigation.Add(title.CloseButton.ButtonComponent);
            // A hidden video or map button gets no node, and neither does a splits button that was
            // never created. The fallbacks below route focus around these nulls.
            var videoButton = VideoButton.Active ? Navigation.Add(VideoButton.Button.ButtonComponent) : null;
            var mapButton = MapButton.Active ? Navigation.Add(MapButton.Button.ButtonComponent) : null;
            var ridersButton = Navigation.Add(RidersButton.Button.ButtonComponent);
            var splitsButton = SplitsButton == null ? null : Navigation.Add(SplitsButton.Button.ButtonComponent);
            var optionsButton = Navigation.Add(SettingsButton.Button.ButtonComponent);
            var quitButton = Navigation.Add(EndWatchButton.Button.ButtonComponent);

            // With all buttons present: middleRight is splits, firstFromLeft is map,
            // firstFromRight is video, ridersLeftNode is splits and ridersRightNode is riders. If
            // video and map are both hidden and splits is absent, every one of these falls back to
            // riders or close, so focus cycles between close and riders.
            var middleRight = splitsButton ?? ridersButton;
            var firstFromLeft = mapButton ?? videoButton ?? middleRight;
            var firstFromRight = videoButton ?? mapButton ?? ridersButton;
            var mapLeftNode = videoButton ?? mapButton ?? closeButton;
            var mapRightNode = mapButton ?? videoButton ?? closeButton;
            // When the top row is empty, left and right from riders lead to close. Otherwise left
            // wraps to splits, or to riders itself if there is no splits button.
            var ridersLeftNode = videoButton == null && mapButton == null ? closeButton : splitsButton ?? ridersButton;
            var ridersRightNode = videoButton == null && mapButton == null ? closeButton : ridersButton;

            // Up from close wraps to quit, so vertical movement cycles through the whole menu.
            closeButton.Down(firstFromLeft)
                .Left(firstFromLeft)
                .Right(firstFromRight)
                .Up(quitButton);

            // The ?. skips the whole chain when the node is null, so hidden buttons get no links.
            videoButton?.Left(closeButton)
                .Right(mapButton ?? closeButton)
                .Up(closeButton)
                .Down(ridersButton);

            mapButton?.Left(videoButton ?? closeButton)
                .Right(closeButton)
                .Up(closeButton)
                .Down(middleRight);

            ridersButton.Left(ridersLeftNode)
                .Right(splitsButton ?? ridersRightNode)
                .Up(mapLeftNode)
                .Down(optionsButton);

            splitsButton?.Left(ridersButton)
                .Right(ridersRightNode)
                .Up(mapRightNode)
                .Down(quitButton);

            // Options and quit point to each other both left and right. Down from either wraps
            // back to close.
            optionsButton.Left(quitButton)
                .Right(quitButton)
                .Up(ridersButton)
                .Down(closeButton);

            quitButton.Left(optionsButton)
                .Right(optionsButton)
                .Up(middleRight)
                .Down(closeButton);

            // Close is the starting focus whichever buttons are present.
            Navigation.Default = closeButton;
        }
    }
}
