/*
 * Draws one video row and turns its buttons into callbacks. Initialize makes three labels and five
 * buttons; each button starts hidden and, on click, calls the matching Action property with this
 * view. SetVideo, called again on every refresh, writes the labels from the video's info, status
 * and progress. It also switches each button's Active from the status and remembers RouteId, so an
 * action handler knows which video a click is for. LayoutChildren places the labels at fixed
 * offsets and lines up only the active buttons from the right edge. A change of status therefore
 * changes which buttons are laid out.
 */
using System;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Video
{
    /// <summary>
    /// One route video of the video manager: its name, download state and size, and the buttons
    /// the state allows (pause or continue and cancel while downloading, retry after a failure,
    /// delete when done, failed or cancelled).
    /// </summary>
    public class VideoManagerItemView : UIView
    {
        /// <summary>
        /// Row height used by the screen that stacks these rows; the buttons are centred vertically
        /// in it.
        /// </summary>
        public const float ItemHeight = 72;

        private UILabel nameLabel;
        private UILabel statusLabel;
        private UILabel sizeLabel;

        public int RouteId { get; private set; }
        public UIButton PauseButton { get; private set; }
        public UIButton ContinueButton { get; private set; }
        public UIButton CancelButton { get; private set; }
        public UIButton RetryButton { get; private set; }
        public UIButton DeleteButton { get; private set; }

        /// <summary>
        /// Each action receives the row itself so one handler can serve every row through RouteId;
        /// while an action is null its button does nothing.
        /// </summary>
        public Action<VideoManagerItemView> PauseAction { get; set; }
        public Action<VideoManagerItemView> ContinueAction { get; set; }
        public Action<VideoManagerItemView> CancelAction { get; set; }
        public Action<VideoManagerItemView> RetryAction { get; set; }
        public Action<VideoManagerItemView> DeleteAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.White15;
            SetCornerRadius(8);

            // Created without text; SetVideo fills all three labels.
            nameLabel = LabelFactory.Create(transform, null, 18, FontTypeFace.Proportional);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Color = Colors.White;
            statusLabel = LabelFactory.Create(transform, null, 14, FontTypeFace.Proportional);
            statusLabel.name = nameof(statusLabel);
            statusLabel.Color = Colors.White70;
            sizeLabel = LabelFactory.Create(transform, null, 14, FontTypeFace.Proportional);
            sizeLabel.name = nameof(sizeLabel);
            sizeLabel.Color = Colors.White70;

            // The lambdas read the Action property when clicked, so actions set after Initialize
            // still take effect.
            PauseButton = CreateButton(nameof(PauseButton), "videoManagerPause", () => PauseAction?.Invoke(this));
            ContinueButton = CreateButton(nameof(ContinueButton), "videoManagerContinue", () => ContinueAction?.Invoke(this));
            CancelButton = CreateButton(nameof(CancelButton), "videoManagerCancel", () => CancelAction?.Invoke(this));
            RetryButton = CreateButton(nameof(RetryButton), "videoManagerRetry", () => RetryAction?.Invoke(this));
            DeleteButton = CreateButton(nameof(DeleteButton), "videoManagerDelete", () => DeleteAction?.Invoke(this));
        }

        /// <summary>
        /// Shows the video's name and size and the state's label and buttons; while downloading,
        /// the size reads as downloaded / total.
        /// </summary>
        public void SetVideo(RouteVideoInfo info, RouteVideoDownloadStatus status, RouteVideoDownloadProgress progress)
        {
            RouteId = info.RouteId;
            nameLabel.Text = info.Name;
            statusLabel.Text = I18n.Other.Get(GetStatusKey(status));

            var size = Units.FormatMemory(info.Size);
            // Progress is shown only when there is one and the download is not Done; Done, or a
            // null progress, shows the total size from the info instead.
            if (progress != null && status != RouteVideoDownloadStatus.Done)
            {
                size = Units.FormatMemory(progress.DownloadedBytes) + " / " + Units.FormatMemory(progress.TotalBytes);
            }

            // The size text, either alone or as downloaded / total, is put into the localised size
            // format.
            sizeLabel.Text = string.Format(I18n.Other.Get("videoManagerSizeFormat"), size);

            // Pausing and Cancelling count as neither, so in those states, and in the
            // not-downloaded default, no button is shown at all.
            var downloading = status == RouteVideoDownloadStatus.Running || status == RouteVideoDownloadStatus.Paused;
            PauseButton.Active = status == RouteVideoDownloadStatus.Running;
            ContinueButton.Active = status == RouteVideoDownloadStatus.Paused;
            CancelButton.Active = downloading;
            RetryButton.Active = status == RouteVideoDownloadStatus.Failed;
            // A failed download shows both Retry and Delete.
            DeleteButton.Active = status == RouteVideoDownloadStatus.Done || status == RouteVideoDownloadStatus.Failed || status == RouteVideoDownloadStatus.Cancelled;
            // The set of active buttons decides the layout, so it must run again.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The name takes the top half width; status and size share a second line at y 40, a
            // quarter width each, the size starting where the status ends.
            nameLabel.Size = new Vector2(Width / 2, 24);
            nameLabel.Position = new Vector2(16, 10);
            statusLabel.Size = new Vector2(Width / 4, 20);
            statusLabel.Position = new Vector2(16, 40);
            sizeLabel.Size = new Vector2(Width / 4, 20);
            sizeLabel.Position = new Vector2(16 + Width / 4, 40);

            // Visible buttons stand in a row from the right edge.
            var right = Width - 16;
            // Placed right to left in this order, so Delete is rightmost: a failed video shows
            // Retry 8 left of Delete, and a running one shows Pause left of Cancel.
            foreach (var button in new[] { DeleteButton, RetryButton, CancelButton, ContinueButton, PauseButton })
            {
                if (!button.Active)
                {
                    continue;
                }

                button.Right = right;
                button.CenterY = Height / 2;
                right = button.Left - 8;
            }
        }

        private UIButton CreateButton(string name, string textKey, Action action)
        {
            var button = ButtonFactory.CreateWhite25(transform, I18n.Other.Get(textKey), null, ButtonSize.Small, ButtonStyle.Round);
            button.name = name;
            button.OnClick.AddListener(() => action());
            // Hidden until SetVideo turns on the buttons the status allows.
            button.Active = false;
            return button;
        }

        /// <summary>
        /// Maps a status to its localised text key; any status not listed falls back to the
        /// not-downloaded text.
        /// </summary>
        private static string GetStatusKey(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.Running:
                    return "videoManagerDownloading";
                case RouteVideoDownloadStatus.Pausing:
                    return "videoManagerPausing";
                case RouteVideoDownloadStatus.Paused:
                    return "videoManagerPaused";
                case RouteVideoDownloadStatus.Cancelling:
                    return "videoManagerCancelling";
                case RouteVideoDownloadStatus.Cancelled:
                    return "videoManagerCancelled";
                case RouteVideoDownloadStatus.Failed:
                    return "videoManagerFailed";
                case RouteVideoDownloadStatus.Done:
                    return "videoManagerDownloaded";
                default:
                    return "videoManagerNotDownloaded";
            }
        }
    }
}
