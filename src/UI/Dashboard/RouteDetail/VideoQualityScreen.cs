/*
 * Lets the user pick one of a route's videos by quality. SetRouteInfo builds one button per
 * offered video in a centred row beneath two info texts, and clicking a button sends that video
 * through VideoQualityChosen and closes the screen. Each button shows the file size, a resolution
 * such as 720p and an abbreviation from the Quality table. Focus navigation is rebuilt after the
 * buttons are added so it links the close button with every option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.RouteDetail
{
	public class VideoQualityScreen : ScreenWithBackground
	{
		public Action<RouteVideoData> VideoQualityChosen;
		
		private TitleViewBase title;
		private UINavigation navigation;
		private List<VideoQualityButtonView> buttonList = new List<VideoQualityButtonView>();
		
		/// <summary>
		/// Maps a resolution to its abbreviation and font size; resolutions not listed get an empty
		/// abbreviation at size 30.
		/// </summary>
		public IReadOnlyDictionary<int, (string, int)> Quality = new Dictionary<int, (string, int)>()
		{
			{ 540, ("SD", 30) }, 
			{ 720, ("HD", 30) },
			{ 1080, ("FullHD", 25) }, 
			{ 1440, ("2K", 30) },
		};
		
		private UIRect rowContainer;
		private HorizontalLayoutGroup row;
		
		private UILabel selectVideoQualityInfoText;
		private UILabel streamingInfoText;

		protected override void Initialize()
		{
			base.Initialize();
        
			title = UIRect.Create<TitleViewDesktop>(transform);
			title.CloseButtonAction = Close;
			title.SetTitle(I18n.Dashboard.Get("videoQualityScreenTitle"));

			selectVideoQualityInfoText =
				LabelFactory.Create(transform, I18n.Dashboard.Get("videoDownloadInformationLabel"), 16,
					FontTypeFace.Proportional);
			selectVideoQualityInfoText.name = "selectVideoQualityInfoText";
			selectVideoQualityInfoText.TrimSize(600);
			
			streamingInfoText =
				LabelFactory.Create(transform, I18n.Dashboard.Get("videoStreamingInformationLabel"), 16,
					FontTypeFace.Proportional);
			streamingInfoText.name = "streamingInfoText";
			streamingInfoText.TrimSize(600);
			
			CloseOnEscape = true;
			
			rowContainer = UIRect.Create<UIRect>(transform);
			row = rowContainer.AddComponent<HorizontalLayoutGroup>();
			row.childControlHeight = false;
			row.childControlWidth = false;
			row.childForceExpandHeight = false;
			row.childForceExpandWidth = false;
			row.spacing = 60f;
			row.childAlignment = TextAnchor.MiddleCenter;

			navigation = AddComponent<UINavigation>();
			SetupNavigation();
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			title.Width = Width;
			title.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);
			
			selectVideoQualityInfoText.Layout(0.5f, 0f, 0.5f, 0f, 0f, 114f, 0f, 0f);
			streamingInfoText.Top = selectVideoQualityInfoText.Bottom + 24;
			streamingInfoText.Left = selectVideoQualityInfoText.Left;

			rowContainer.Width = Width;
			rowContainer.Height = 130f;
			rowContainer.Top = streamingInfoText.Bottom + 54;
		}

		public void SetRouteInfo(RouteInfoData routeInfo)
		{
			// Sorting by quality, then with IsOFlow entries first, places the IsOFlow copy of a
			// quality directly before its plain copy.
			var list = routeInfo.Videos
				.OrderBy(x=>x.Quality)
				.ThenByDescending(x => x.IsOFlow)
				.ToList();

			// Holds the quality of the last IsOFlow video so a plain video of the same quality
			// right after it is skipped. For example, 720 IsOFlow, 720 plain and 1080 plain yield
			// two buttons: 720 IsOFlow and 1080 plain.
			var buttonQuality = 0;
			foreach (var video in list)
			{
				if (video.IsOFlow)
					buttonQuality = video.Quality;
				else
				{
					if (buttonQuality == video.Quality)
					{
						buttonQuality = 0;
						continue;
					}
				}

				var button = UIRect.Create<VideoQualityButtonView>(row.transform);
				button.Button.name = "VideoQualityButton" + buttonList.Count;
				button.SetButtonLabel(ConvertSize(video.Size));
				
				var abbreviation = "";
				var fontSize = 30;
				if (Quality.ContainsKey(video.Quality))
				{
					(abbreviation, fontSize) = Quality[video.Quality];
				}

				button.Abbreviation = abbreviation;
				button.AbbreviationFontSize = fontSize;
				button.SetQuality(video.Quality + "p");

				// Each button's action captures its own loop video, so the chosen video is
				// reported before the screen closes.
				button.ButtonClickAction = () =>
				{
					VideoQualityChosen?.Invoke(video);
					Close();
				};
				
				buttonList.Add(button);
			}
			
			SetupNavigation();
		}

		private string ConvertSize(double bytes)
		{
			// Sizes strictly above 1,000,000,000 bytes show in gigabytes to one decimal, while
			// exactly that amount or less shows in whole megabytes.
			if (bytes > 1000 * 1000 * 1000)
			{
				var gigabytes = UnitConverter.ConvertInformation(bytes
					, Unit.Byte, Unit.Gigabyte);
				return Math.Round(gigabytes, 1) + " GB";
			}
			else
			{
				var megabytes = UnitConverter.ConvertInformation(bytes
					, Unit.Byte, Unit.Megabyte);
				return Math.Round(megabytes, 0) + " MB";
			}
		}

		private void SetupNavigation()
		{
			// Skipped while the navigation component is disabled. Initialize also calls this with
			// an empty list, when only the close button gets registered.
			if (!navigation.enabled)
				return;
			
			navigation.Clear();
			var closeButtonNode = navigation.Add(title.CloseButton.ButtonComponent);
			var lastNode = closeButtonNode;
			foreach (var buttonView in buttonList)
			{
				var node = navigation.Add(buttonView.Button.ButtonComponent);
				node.Up(closeButtonNode).Down(closeButtonNode).Left(lastNode);
				lastNode.Right(node);
				lastNode = node;
			}

			if (buttonList.Count > 0)
			{
				// Wraps the ends: right from the last option returns to close, and left, up and
				// down from close go to the last option.
				lastNode.Right(closeButtonNode);
				closeButtonNode.Left(lastNode).Down(lastNode).Up(lastNode);
			}
			
			// Focus starts on the last option, or on the close button when there are no options.
			navigation.Default = lastNode;
			navigation.UpdateTopology();
		}
	}
}
