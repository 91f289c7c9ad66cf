using System;
using System.Globalization;
using Sydenor.Backend.Event;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// Detail header of the selected event on the events dashboard: name, local start time and
    /// rider count, with the group ride, password and smart trainer icons, the start list button
    /// and, while the event is in progress, the watch button. Subclasses place the children for
    /// their platform after the base layout.
    /// </summary>
    public abstract class EventDetailViewBase : UIView
    {
        private const string GroupRideIconPath = "Images/Icons/icon-groupride";
        private const string PasswordIconPath = "Images/Icons/icon-lock";
        private const string SmartTrainerIconPath = "Images/Icons/icon-trainer";
        private const float IconSize = 24f;

        protected UILabel raceNameLabel;
        protected UILabel startTimeLabel;
        protected UILabel raceRidersLabel;
        protected UIImage groupRideIcon;
        protected UIImage passwordIcon;
        protected UIImage smartTrainerIcon;

        /// <summary>
        /// Called by the start list button with the shown event's id and type.
        /// </summary>
        public Action<int?, EventType?> ShowStartList;

        /// <summary>
        /// Id of the shown event; null while no event is shown.
        /// </summary>
        public int? EventId { get; set; }

        public EventType? EventType { get; private set; }

        public UIButton StartListButton { get; private set; }

        /// <summary>
        /// Shown only while the event is in progress.
        /// </summary>
        public UIButton WatchButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            raceNameLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
            raceNameLabel.name = "raceNameLabel";
            raceNameLabel.Color = Colors.White;
            raceNameLabel.Alignment = TextAnchor.MiddleLeft;

            startTimeLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            startTimeLabel.name = "startTimeLabel";
            startTimeLabel.Color = Colors.LightGray;
            startTimeLabel.Alignment = TextAnchor.MiddleLeft;

            raceRidersLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            raceRidersLabel.name = "raceRidersLabel";
            raceRidersLabel.Color = Colors.LightGray;
            raceRidersLabel.Alignment = TextAnchor.MiddleLeft;

            groupRideIcon = CreateIcon("groupRideIcon", GroupRideIconPath);
            passwordIcon = CreateIcon("passwordIcon", PasswordIconPath);
            smartTrainerIcon = CreateIcon("smartTrainerIcon", SmartTrainerIconPath);

            StartListButton = ButtonFactory.CreateTransparent(transform, I18n.Dashboard.Get("startListButton"));
            StartListButton.name = "StartListButton";
            StartListButton.OnClick.AddListener(() => ShowStartList?.Invoke(EventId, EventType));

            WatchButton = ButtonFactory.CreateTransparent(transform, I18n.Dashboard.Get("watchButton"));
            WatchButton.name = "WatchButton";
            WatchButton.Active = false;
        }

        private UIImage CreateIcon(string iconName, string path)
        {
            UIImage icon = Create<UIImage>(transform, iconName);
            icon.Sprite = Resources.Load<Sprite>(path);
            icon.Size = new Vector2(IconSize, IconSize);
            icon.Active = false;
            return icon;
        }

        public virtual void Set(string raceName, EventType eventType, string authorName, DateTime startTimeUtc, int rider, bool passwordRequired, bool smartTrainersOnly, bool inProgress)
        {
            EventType = eventType;
            raceNameLabel.Text = raceName;
            DateTime localStartTime = startTimeUtc.ToLocalTime();
            startTimeLabel.Text = localStartTime.ToString("g", CultureInfo.CurrentCulture);
            raceRidersLabel.Text = rider + " " + I18n.Dashboard.Get(rider == 1 ? "challengesRider" : "challengesRiders");

            groupRideIcon.Active = eventType == Backend.Event.EventType.GroupRide;
            passwordIcon.Active = passwordRequired;
            smartTrainerIcon.Active = smartTrainersOnly;
            WatchButton.Active = inProgress;

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            raceNameLabel.Size = new Vector2(Mathf.Max(0f, Width - 46f), 30f);
            raceNameLabel.Left = 23f;
            raceNameLabel.Top = 20f;
            startTimeLabel.Size = new Vector2(Mathf.Max(0f, Width - 46f), 19f);
            startTimeLabel.Left = 23f;
            startTimeLabel.Top = raceNameLabel.Bottom + 4f;
            raceRidersLabel.Size = new Vector2(Mathf.Max(0f, Width / 2f - 23f), 19f);

            // Visible icons line up from the right edge, at the height of the name.
            float right = Width - 23f;
            foreach (UIImage icon in new[] { groupRideIcon, passwordIcon, smartTrainerIcon })
            {
                if (!icon.Active)
                {
                    continue;
                }
                icon.Right = right;
                icon.CenterY = raceNameLabel.CenterY;
                right = icon.Left - 8f;
            }

            StartListButton.SetPreferredWidth();
            WatchButton.SetPreferredWidth();
            WatchButton.Layout(1, 1, 1, 1, 0, 0, 23 + StartListButton.Width + 12, 20);
        }
    }
}
