/*
 * A fixed-height row of three labels, used both for rider rows and for the start list header. Set
 * and SetHeader only change the texts and mark the layout dirty. LayoutChildren then places the
 * FTP and age columns from the right edge and gives the name the width that remains.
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
    /// Row of a start list: the rider's number and name (with the team), age and FTP; as a header
    /// it names the columns.
    /// </summary>
    public class StartListViewItem : UIListViewItem
    {
        /// <summary>
        /// StartListView uses this for both header and row heights.
        /// </summary>
        public const float ViewHeight = 48f;

        private const float ColumnWidth = 80f;

        private UILabel nameLabel;
        private UILabel ageLabel;
        private UILabel ftpLabel;

        protected override void Initialize()
        {
            base.Initialize();

            nameLabel = CreateLabel("nameLabel", TextAnchor.MiddleLeft);
            ageLabel = CreateLabel("ageLabel", TextAnchor.MiddleRight);
            ftpLabel = CreateLabel("ftpLabel", TextAnchor.MiddleRight);
        }

        private UILabel CreateLabel(string labelName, TextAnchor alignment)
        {
            UILabel label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.name = labelName;
            label.Color = Colors.White;
            label.Alignment = alignment;
            return label;
        }

        public void SetHeader()
        {
            // The name column has no heading.
            nameLabel.Text = string.Empty;
            ageLabel.Text = I18n.Dashboard.Get("startListAge");
            ftpLabel.Text = I18n.Dashboard.Get("startListFtp");
            NeedsLayoutChildren = true;
        }

        public void Set(int number, EventRiderData rider)
        {
            // A rider with a team shows as "Name (Team)", and one without a team shows the name
            // alone.
            string name = string.IsNullOrEmpty(rider.TeamName) ? rider.Name : rider.Name + " (" + rider.TeamName + ")";
            nameLabel.Text = number + ". " + name;
            // An age or FTP of zero or less shows as "-".
            ageLabel.Text = rider.Age > 0 ? rider.Age.ToString(CultureInfo.CurrentCulture) : "-";
            ftpLabel.Text = rider.Ftp > 0 ? rider.Ftp.ToString(CultureInfo.CurrentCulture) : "-";
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            ftpLabel.Size = new Vector2(ColumnWidth, Height);
            // Example for a 600 px row: FTP starts at 600-16-80 = 504, age at 424, and the name
            // runs from 16 with width 424-32 = 392, which leaves a 16 px gap before the age
            // column.
            ftpLabel.Left = Width - 16f - ColumnWidth;
            ftpLabel.Top = 0f;
            ageLabel.Size = new Vector2(ColumnWidth, Height);
            ageLabel.Left = ftpLabel.Left - ColumnWidth;
            ageLabel.Top = 0f;
            // The width is clamped at 0 so a very narrow row never gets a negative width.
            nameLabel.Size = new Vector2(Mathf.Max(0f, ageLabel.Left - 32f), Height);
            nameLabel.Left = 16f;
            nameLabel.Top = 0f;
        }
    }
}
