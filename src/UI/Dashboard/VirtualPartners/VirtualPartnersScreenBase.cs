/*
 * Builds the virtual partners screen and routes every user action to its
 * VirtualPartnersScreenController. The controller is added in Awake, before Initialize, because
 * Initialize hands the controller's ToggleSelection, Order, Search and LoadPage methods to the
 * filter view and to both list views. Both lists report selection changes to the same
 * ToggleSelection handler. Only the available list indicates selection and asks for more pages.
 * ShowError places a message over the available list's area.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	/// <summary>
	/// Screen for choosing the virtual partners of a route: the title with its close button, the
	/// chosen partners on the left and the filterable, paged list of available partners on the
	/// right. The controller is added in Awake so callers can set it up right after CreateScreen.
	/// </summary>
	public class VirtualPartnersScreenBase : BaseScreen
	{
		private const float Margin = 24f;

		private TitleViewBase titleView;

		private UILabel selectedTitle;

		private UILabel errorLabel;

		public VirtualPartnersScreenController Controller { get; private set; }

		public VirtualPartnersFilterView FilterView { get; private set; }

		public VirtualPartnersListView SelectedList { get; private set; }

		public VirtualPartnersListView AvailableList { get; private set; }

		public static VirtualPartnersScreenBase CreateScreen()
		{
			// Creates the base type directly rather than choosing a desktop or mobile variant.
			return UIScreen.CreateScreen<VirtualPartnersScreenBase>();
		}

		protected override void Awake()
		{
			base.Awake();
			Controller = this.AddComponent<VirtualPartnersScreenController>();
		}

		protected override void Initialize()
		{
			base.Initialize();
			CloseOnEscape = true;

			// The desktop title view is used here on every platform.
			titleView = UIRect.Create<TitleViewDesktop>(transform);
			titleView.SetTitle(I18n.Dashboard.Get("virtualPartnersTitle"));
			titleView.CloseButtonAction = Close;

			selectedTitle = LabelFactory.Create(transform, I18n.Dashboard.Get("virtualPartnersSelectedTitle"), 19, FontTypeFace.Proportional);
			selectedTitle.name = "selectedTitle";
			selectedTitle.Alignment = TextAnchor.MiddleLeft;

			SelectedList = UIRect.Create<VirtualPartnersListView>(transform, "SelectedList");
			SelectedList.Controller.VirtualPartnerSelectionChanged = Controller.ToggleSelection;

			FilterView = UIRect.Create<VirtualPartnersFilterView>(transform);
			FilterView.OrderAction = Controller.Order;
			FilterView.SearchAction = Controller.Search;

			AvailableList = UIRect.Create<VirtualPartnersListView>(transform, "AvailableList");
			// Only the available list has IndicateSelected set and a LoadPageAction, so paging
			// applies to it alone.
			AvailableList.Controller.IndicateSelected = true;
			AvailableList.Controller.LoadPageAction = Controller.LoadPage;
			AvailableList.Controller.VirtualPartnerSelectionChanged = Controller.ToggleSelection;

			errorLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
			errorLabel.name = "errorLabel";
			errorLabel.Color = Colors.LightGray;
			// Stays hidden until ShowError is called.
			errorLabel.Active = false;
		}

		public void ShowError(string message)
		{
			errorLabel.Text = message;
			errorLabel.Active = true;
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			titleView.Size = new Vector2(Width, titleView.GetHeight());
			titleView.Position = Vector2.zero;

			// Two equal columns with a margin on each side and between them: Width 1000 gives
			// (1000-72)/2 = 464 px each, and the right column starts at 48+464 = 512.
			float columnWidth = (Width - 3f * Margin) / 2f;
			float top = titleView.Bottom + Margin;
			selectedTitle.Size = new Vector2(columnWidth, 30f);
			selectedTitle.Position = new Vector2(Margin, top);
			// Each list fills down to one margin above the bottom, and the clamp stops a short
			// screen from producing a negative height.
			SelectedList.Size = new Vector2(columnWidth, Mathf.Max(0f, Height - selectedTitle.Bottom - Margin));
			SelectedList.Position = new Vector2(Margin, selectedTitle.Bottom);

			// Only the filter view's width is set here, and its own height decides its Bottom and
			// so where the available list starts.
			FilterView.Width = columnWidth;
			FilterView.Position = new Vector2(2f * Margin + columnWidth, top);
			AvailableList.Size = new Vector2(columnWidth, Mathf.Max(0f, Height - FilterView.Bottom - Margin));
			AvailableList.Position = new Vector2(FilterView.Left, FilterView.Bottom);

			// The error label covers exactly the area of the available list.
			errorLabel.Size = AvailableList.Size;
			errorLabel.Position = AvailableList.Position;
		}
	}
}
