using Sydenor.Backend.Event;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventDetailViewDesktop : EventDetailViewBase
    {
        private UILabel raceAuthorLabel;

        protected override void Initialize()
        {
            base.Initialize();
            
            raceAuthorLabel = Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            raceAuthorLabel.name = "raceAuthorLabel";
            raceAuthorLabel.Color = Colors.LightGray;
            raceAuthorLabel.Alignment = TextAnchor.MiddleLeft;
        }

        public override void Set(string raceName, EventType eventType, string authorName, DateTime startTimeUtc, int rider, bool passwordRequired, bool smartTrainersOnly, bool inProgress)
        {
            base.Set(raceName, eventType, authorName, startTimeUtc, rider, passwordRequired, smartTrainersOnly,
                     inProgress);
            raceAuthorLabel.Text = I18n.Dashboard.Get( "raceAuthorLabel", authorName );
            // The width is the view width minus 23 on each side, matching the 23 left offset in
            // LayoutChildren; it uses the Width current when Set runs.
            raceAuthorLabel.Size = new Vector2(Width - 46, 19);

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            raceAuthorLabel.Left = 23;
            // Depends on startTimeLabel having been placed by base.LayoutChildren just above.
            raceAuthorLabel.Top = startTimeLabel.Bottom + 4;
            StartListButton.Layout(1, 1, 1, 1, 0, 0, 23, 20);
            raceRidersLabel.Layout(0, 1, 0, 1, 23, 0, 0, 18);
        }
    }
}
