/*
 * A list row that shows only a centered "no achievements" message. The message width is capped at
 * the row width minus 160 units on each side. ViewHeight is public.
 */
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
	public class EmptyAchievementsListViewItem : UIListViewItem
	{
		public const int ViewHeight = 168;
		private const int SideInset = 160;

		private NoDataView emptyView;

		protected override void Initialize()
		{
			base.Initialize();
			emptyView = Create<NoDataView>(transform);
			emptyView.name = "emptyView";
			emptyView.SetLabel(I18n.Other.Get("noAchievementsLabel"));
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Example: a row 1000 wide leaves 680 for the message.
			emptyView.MaxWidth = Width - (2 * SideInset);
			emptyView.TrimSize();
			emptyView.Center = Size / 2f;
		}
	}
}
