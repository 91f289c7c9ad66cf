/*
 * Career level badge drawn as a sprite. SetLevel ignores blank URLs and keeps the previous one.
 * The view stays inactive and cleared until a sprite loads, after which the Loaded callback
 * activates it in white.
 */
using System;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
	public class CurrentCareerLevelImage: UICachedImageView
	{
		protected override void Initialize()
		{
			base.Initialize();

			Loaded = UpdateCareerLevelImageColor;
			UpdateCareerLevelImageColor();
		}

		public void SetLevel(string url)
		{
			if (!String.IsNullOrWhiteSpace(url))
			{
				Url = url;	
			}
			
			UpdateCareerLevelImageColor();
			NeedsLayoutChildren = true;
		}
		
		private void UpdateCareerLevelImageColor()
		{
			if (IsLoaded)
			{
				Active = true;
				Color = Color.white;
			}
			else
			{
				Sprite = null;
				Active = false;
				Color = BackgroundColor;
			}
		}
	}
}
