/*
 * Shows one event in a fixed-height list row: a bold name, and a grey info line with the start
 * time in local time and the number of registered riders. Set fills both labels and asks for
 * layout. LayoutChildren stacks the labels with 16 units of padding on each side.
 */
using System.Globalization;
using Sydenor.Backend.Event;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// Row of an event list: the event name with its local start time and rider count.
    /// </summary>
    public class OnlineRaceListViewItem : UIListViewItem
    {
        /// <summary>
        /// Height the list view gives each row; the labels use 8 + 24 + 4 + 20 = 56 of it.
        /// </summary>
        public const float ViewHeight = 64f;

        private UILabel nameLabel;
        private UILabel infoLabel;

        protected override void Initialize()
        {
            base.Initialize();

            nameLabel = LabelFactory.Create(transform, 18, Fonts.WorkSansBold);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;

            infoLabel = LabelFactory.Create(transform, 14, FontTypeFace.Proportional);
            infoLabel.name = "infoLabel";
            infoLabel.Color = Colors.LightGray;
            infoLabel.Alignment = TextAnchor.MiddleLeft;
        }

        public void Set(EventData eventData)
        {
            nameLabel.Text = eventData.Name;
            // The rider count is the number of ids in RacerIds.
            int riders = eventData.RacerIds.Count;
            // The UTC start time is converted to local time and formatted with "g", the current
            // culture's short date and short time.
            infoLabel.Text = eventData.StartTimeUtc.ToLocalTime().ToString("g", CultureInfo.CurrentCulture) + " | " + riders + " "
                + I18n.Dashboard.Get(riders == 1 ? "challengesRider" : "challengesRiders");
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            nameLabel.Size = new Vector2(Mathf.Max(0f, Width - 32f), 24f);
            nameLabel.Left = 16f;
            nameLabel.Top = 8f;
            infoLabel.Size = new Vector2(Mathf.Max(0f, Width - 32f), 20f);
            infoLabel.Left = 16f;
            infoLabel.Top = nameLabel.Bottom + 4f;
        }
    }
}
