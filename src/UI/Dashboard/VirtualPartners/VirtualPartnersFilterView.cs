/*
 * Builds the header panel of the partner list: a title, a search field with an icon button, and
 * time and power sort buttons. It does not sort or search itself. It reports each choice through
 * OrderAction, with the column and the button's current Order, and through SearchAction, with the
 * raw input text. Clicking one sort button deselects the other, while the clicked button handles
 * its own selection.
 */
using System;
using PeldaRia.UI;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersFilterView : UIView
	{
		private const float Inset = 16f;

		private const float ItemsHeight = 32f;

		private const float SearchIconSize = 24f;

		private const float SearchInputWidth = 200f;

		public UILabel Title { get; private set; }

		public VirtualPartnersFilterButton WattkgSortButton { get; private set; }

		public VirtualPartnersFilterButton TimeSortButton { get; private set; }

		public UIButton SearchButton { get; private set; }

		public UIInputField SearchInput { get; private set; }

		public Action<VirtualPartnerOrderBy, VirtualPartnerOrderDirection> OrderAction { get; set; }

		public Action<string> SearchAction { get; set; }

		protected override void Initialize()
		{
			base.Initialize();
			BackgroundColor = Colors.VirtualPartnersBackgroundGray;
			Title = LabelFactory.Create(base.transform, 25, Fonts.WorkSansBlack);
			Title.Text = I18n.Dashboard.Get("virtualPartnersAvailableTitle");
			Title.Alignment = TextAnchor.MiddleLeft;
			WattkgSortButton = UIRect.Create<VirtualPartnersFilterButton>(base.transform);
			WattkgSortButton.name = "WattkgSortButton";
			WattkgSortButton.Text = I18n.Workout.Get("power");
			WattkgSortButton.OnClick.AddListener(WattkgClicked);
			TimeSortButton = UIRect.Create<VirtualPartnersFilterButton>(base.transform);
			TimeSortButton.name = "TimeSortButton";
			TimeSortButton.Text = I18n.Workout.Get("time");
			TimeSortButton.OnClick.AddListener(TimeClicked);
			// Time starts as the active sort, so the panel opens with one button highlighted.
			TimeSortButton.Select();
			SearchInput = InputFieldFactory.Create(base.transform, InputFieldSize.Small, TextAnchor.MiddleLeft);
			SearchInput.PlaceholderText = I18n.Dashboard.Get("virtualpartnersSearchPlaceholder");
			// Enter starts a search only when the callback reports the field as focused.
			SearchInput.OnEnterPressed.AddListener(delegate(bool focused)
			{
				if (focused)
				{
					OnSearch();
				}
			});
			SearchButton = UIRect.Create<UIButton>(base.transform);
			SearchButton.AddComponent<MouseOverPointer>();
			SearchButton.Size = new Vector2(24f, 24f);
			SearchButton.SetCornerRadius(12f);
			SearchButton.Image.Size = SearchButton.Size;
			SearchButton.Image.Sprite = Resources.Load<Sprite>("Images/Icons/search");
			SearchButton.BackgroundColor = Colors.Clear;
			SearchButton.Image.Color = Colors.Black;
			SearchButton.OnClick.AddListener(OnSearch);
		}

		private void TimeClicked()
		{
			// The other button is cleared, and the time button's current direction is passed on
			// with the time column.
			WattkgSortButton.Deselect();
			OrderAction?.Invoke(VirtualPartnerOrderBy.Time, TimeSortButton.Order);
		}

		private void WattkgClicked()
		{
			TimeSortButton.Deselect();
			OrderAction?.Invoke(VirtualPartnerOrderBy.Wattkg, WattkgSortButton.Order);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// The title spans the width within 16-unit insets at the top, and the row of controls
			// sits 16 above the bottom; with a height of 120, the 32-high controls span y 72–104.
			Title.Size = new Vector2(Width - 32f, 32f);
			Title.CenterX = Width / 2f;
			Title.Top = 16f;
			SearchInput.Size = new Vector2(200f, 32f);
			SearchInput.Left = 16f;
			SearchInput.Bottom = Height - 16f;
			SearchButton.CenterY = SearchInput.CenterY;
			// The search button sits inside the input's right edge, 4 units in.
			SearchButton.Right = SearchInput.Right - 4f;
			// Each button is trimmed before it is placed, because the next button's Left depends
			// on this one's Right.
			TimeSortButton.TrimSize(32f);
			TimeSortButton.CenterY = SearchInput.CenterY;
			TimeSortButton.Left = SearchInput.Right + 16f;
			WattkgSortButton.TrimSize(32f);
			WattkgSortButton.CenterY = TimeSortButton.CenterY;
			WattkgSortButton.Left = TimeSortButton.Right + 16f;
		}

		private void OnSearch()
		{
			// The text is passed unchanged, including when it is empty.
			SearchAction?.Invoke(SearchInput.Text);
		}
	}
}
