/*
 * Shows the app update screen: a rounded panel holding the changelog in a vertical scroll view,
 * one green action button, and a progress bar with a downloaded-size label. UpdateScreenController
 * drives it every frame. It passes the installer download status to ShowStatus, which switches the
 * button text between update, try again and install, or swaps the button for the progress bar
 * while downloading. It also feeds byte counts to UpdateProgress. Keyboard or controller
 * navigation links the title's close button and the action button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Backend.Updater;
using Sydenor.Utils;

//vim: tabstop=4 noexpandtab

namespace Sydenor.UI.Update
{
	public class UpdateScreen : ScreenWithBackground
	{
        /// <summary>
        /// Fixed size of the background panel that holds every other element except the title.
        /// </summary>
        private const int width = 408;
        private const int height = 370;

        private TitleViewBase title;
        private UIView background;
        private UILabel changelogTitle;
        private UILabel changelogLabel;
        private UIButton updateActionButton;
        private UIScrollView changelogContainer;
        private UIProgressBar updateProgressbar;
        private UILabel downloadedLabel;

        private UINavigation navigation;

        private UpdateScreenController controller;
        private InstallerFileDownloadStatus installerStatus;
        
        protected override void Awake()
        {
            base.Awake();

            // Initialize subscribes controller.UpdateAction to the action button, so it relies on
            // controller having been assigned here.
            controller = AddComponent<UpdateScreenController>();
        }
        
		protected override void Initialize()
		{
			base.Initialize();
            CloseOnEscape = true;

            background = UIRect.Create<UIView>(transform);
            background.SetCornerRadius(16);
            background.BackgroundColor = Colors.White15;
            background.Size = new Vector2(width, height);

            title = UIRect.Create<TitleViewDesktop>(transform);
            title.CloseButtonAction = Close;
            title.SetTitle(I18n.General.Get("updateTitle"));

            changelogTitle = LabelFactory.Create(background.transform, size: 25, font: Fonts.WorkSansBlack);
            changelogTitle.Color = Colors.White;
            changelogTitle.Text = I18n.General.Get("changelogTitle");
            changelogTitle.Size = new Vector2(background.Width, 32);

            changelogContainer = ScrollViewFactory.Create(background.transform);
            changelogContainer.Size = new Vector2(background.Width - 32, 200);
            changelogContainer.Horizontal = false;

            changelogLabel = LabelFactory.Create(changelogContainer.Content.transform, size: 16, font: Fonts.WorkSansBold);
            changelogLabel.Color = Colors.White;
            changelogLabel.Size = new Vector2(background.Width - 32, 0);
            // ContentSizeFitter grows the label's height to fit its text after a layout pass;
            // AdjustContainerSize then reads that height.
            changelogLabel.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            changelogLabel.Alignment = TextAnchor.UpperLeft;

            updateActionButton = ButtonFactory.CreateGreen(background.transform, "", size: ButtonSize.Plain, style: ButtonStyle.Plain);
            updateActionButton.OnClick.AddListener(controller.UpdateAction);

            updateProgressbar = ProgressBarFactory.Create(background.transform);
            updateProgressbar.Size = new Vector2(280, 8);
            updateProgressbar.Active = false;

            downloadedLabel = LabelFactory.Create(background.transform, size: 12, font: Fonts.DriveMonoExtraBold);
            downloadedLabel.Color = Colors.LightGray;
            downloadedLabel.Size = new Vector2(background.Width, 20);

            navigation = AddComponent<UINavigation>();

            SetupNavigation();
            SetStartStatus();
        }

        /// <summary>
        /// Pre-download state: the button shows the update text, and the progress bar and size
        /// label are hidden. Layout is requested after the text change.
        /// </summary>
        private void SetStartStatus()
        {
            updateActionButton.Text = I18n.General.Get("updateButton");
            NeedsLayoutChildren = true;

            updateActionButton.Active = true;
            updateProgressbar.Active = false;
            downloadedLabel.Active = false;
        }

        public void ShowStatus(InstallerFileDownloadStatus installerStatus)
        {
            // The controller calls this every frame, so it returns unless the status has changed,
            // leaving text and visibility as they are.
            if (this.installerStatus == installerStatus)
            {
                return;
            }

            this.installerStatus = installerStatus;
            
            switch (installerStatus)
            {
                case InstallerFileDownloadStatus.None:
                    SetStartStatus();
                    break;

                case InstallerFileDownloadStatus.Failed:
                    updateActionButton.Text = I18n.General.Get("tryAgainButton");
                    NeedsLayoutChildren = true;
                    
                    updateActionButton.Active = true;
                    updateProgressbar.Active = false;
                    downloadedLabel.Active = false;
                    break;

                // Only visibility changes here; the bar value and label text come from
                // UpdateProgress.
                case InstallerFileDownloadStatus.DownloadInProgress:
                    updateActionButton.Active = false;
                    updateProgressbar.Active = true;
                    downloadedLabel.Active = true;
                    break;

                case InstallerFileDownloadStatus.Downloaded:
                    updateActionButton.Text = I18n.General.Get("installButton");
                    NeedsLayoutChildren = true;
                    
                    updateActionButton.Active = true;
                    updateProgressbar.Active = false;
                    downloadedLabel.Active = false;
                    break;
            }
        }
        
        public void UpdateProgress(float downloadedSize, float totalSize)
        {
            // Fraction for the bar, for example 25 of 100 downloaded gives 0.25. The controller
            // only calls this when the full file size is above zero, so totalSize is not zero.
            updateProgressbar.Value = downloadedSize / totalSize;
            downloadedLabel.Text = Units.FormatMemory(downloadedSize) + " / " + Units.FormatMemory(totalSize);
        }

        public void SetChangelog(List<string> changelog)
        {
            // Each entry becomes "• entry" plus a newline, and Trim drops the final newline. So
            // ["A", "B"] shows two bullet lines, and an empty list shows nothing.
            var stringChanglelog = changelog.Aggregate(new StringBuilder(), (current, message) => current.Append("• ").AppendLine(message));

            changelogLabel.Text = stringChanglelog.ToString().Trim();
            
            StartCoroutine(AdjustContainerSize());
        }

        /// <summary>
        /// Waits one frame so the ContentSizeFitter has set the label's height, then sizes the
        /// scroll content to match so the whole changelog can scroll.
        /// </summary>
        private IEnumerator AdjustContainerSize()
        {
            yield return null;
            changelogContainer.Content.Size = new Vector2(370, changelogLabel.Size.y);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Width = Width;
            
            title.Layout(0.5f, 0f, 0.5f, 0f, 0, 0, 0, 0);
            background.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 100);
            // Changelog parts are anchored to the panel's top; the button, progress bar and size
            // label are anchored to its bottom at insets of 16, 34 and 45.
            changelogTitle.Layout(0.5f, 0f, 0.5f, 0f, 0, 16, 0, 0);
            changelogContainer.Layout(0.5f, 0f, 0.5f, 0f, 0, 64, 0, 0);
            updateActionButton.Layout(0.5f, 1.0f, 0.5f, 1.0f, 0, 0, 0, 16);
            updateProgressbar.Layout(0.5f, 1.0f, 0.5f, 1.0f, 0, 0, 0, 34);
            downloadedLabel.Layout(0.5f, 1.0f, 0.5f, 1.0f, 0, 0, 5, 45);
        }

		private void SetupNavigation()
		{
			// Leaves the graph unbuilt when the navigation component is disabled.
			if (!navigation.enabled)
			{
				return;
			}

            navigation.Clear();

            var closeButton = navigation.Add(title.CloseButton.ButtonComponent);
            var updateButton = navigation.Add(updateActionButton.ButtonComponent);
            // Down from close reaches the action button; up or right from the action button
            // returns to close, and close holds focus first.
            closeButton.Down(updateButton);
            updateButton.Up(closeButton).Right(closeButton);
			
			navigation.Default = closeButton;
			
            navigation.UpdateTopology();
		}
	}
}
