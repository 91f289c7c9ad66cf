/*
 * A pill-shaped sort button with a direction icon. The first click selects it, and each later
 * click while it is selected flips the sort direction and swaps the icon. Deselect is called from
 * outside when a sibling button is chosen. Order is the value the filter view reports to its
 * listeners.
 */
using System.Runtime.CompilerServices;
using PeldaRia.UI;
using Sydenor.Backend.Route.VirtualPartner;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersFilterButton : UIButton
	{
		private static readonly Color SelectedForegroundColor = Colors.Black;

		private static readonly Color SelectedBackgroundColor = Colors.Yellow;

		private static readonly Color DeselectedForegroundColor = Colors.White;

		private static readonly Color DeselectedBackgroundColor = Colors.Clear;

		private Sprite ascendingSprite;

		private Sprite descendingSprite;

		private const int IconSize = 20;

		private const string IconAscending = "Images/Icons/icon-sort-ascending";

		private const string IconDescending = "Images/Icons/icon-sort-descending";

		public bool Selected { get; private set; }

		public VirtualPartnerOrderDirection Order { get; set; }

		protected override void Awake()
		{
			base.Awake();
			// Both sprites are cached so that SetIcon can swap them without reloading.
			ascendingSprite = Resources.Load<Sprite>("Images/Icons/icon-sort-ascending");
			descendingSprite = Resources.Load<Sprite>("Images/Icons/icon-sort-descending");
		}

		protected override void Initialize()
		{
			base.Initialize();
			Label.Font = Fonts.WorkSansBold;
			Label.FontSize = 16f;
			IconPosition = IconPosition.Right;
			Space = 4f;
			// The button starts unselected, and the icon follows Order's initial value.
			Deselect();
			SetIcon();
			Image.Size = new Vector2(20f, 20f);
			OnClick.AddListener(ButtonClick);
		}

		public void Deselect()
		{
			Selected = false;
			BackgroundColor = DeselectedBackgroundColor;
			// Deselect sets a white border of width 1; Select only zeroes the width and leaves the
			// border colour unchanged.
			BorderColor = DeselectedForegroundColor;
			BorderWidth = 1f;
			Label.Color = DeselectedForegroundColor;
			Image.Color = DeselectedForegroundColor;
		}

		public void Select()
		{
			Selected = true;
			BackgroundColor = SelectedBackgroundColor;
			BorderWidth = 0f;
			Label.Color = SelectedForegroundColor;
			Image.Color = SelectedForegroundColor;
		}

		private void ButtonClick()
		{
			// Clicking an already selected button reverses its direction instead of reselecting
			// it.
			if (Selected)
			{
				ToggleOrder();
			}
			else
			{
				Select();
			}
		}

		private void ToggleOrder()
		{
			// Any value other than Descending becomes Descending, so the order alternates between
			// the two directions.
			Order = ((Order == VirtualPartnerOrderDirection.Descending) ? VirtualPartnerOrderDirection.Ascending : VirtualPartnerOrderDirection.Descending);
			SetIcon();
		}

		private void SetIcon()
		{
			// Ascending shows the ascending sprite; any other order shows the descending one.
			Icon = ((Order == VirtualPartnerOrderDirection.Ascending) ? ascendingSprite : descendingSprite);
		}

		public void TrimSize(float height)
		{
			Height = height;
			Label.TrimSize();
			// The width is the label width plus the 20-unit icon and 24 for spacing and padding; a
			// 60-wide label gives 104.
			Width = Label.Width + 20f + 24f;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// A radius of half the height rounds the ends fully; a height of 32 gives a radius of
			// 16.
			SetCornerRadius(Height / 2f);
			Label.TrimSize();
		}
	}
}
