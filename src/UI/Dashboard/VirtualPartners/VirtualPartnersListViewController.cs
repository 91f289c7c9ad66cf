/*
 * Keeps the paging and selection state for the VirtualPartnersListView on the same GameObject and
 * reads the user's unit system and power unit through IoC. It edits the data source's list
 * directly and reloads the view after each change. Page loading is delegated through
 * LoadPageAction, and results come back through AddItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersListViewController : ViewController
	{
		public const int PageSize = 100;

		/// <summary>
		/// The initial value of 100 lets the first LoadNextPage request go out; any smaller value
		/// set later stops further requests.
		/// </summary>
		public int LastLoadedCount { get; set; } = 100;


		public List<VirtualPartnerData> Data
		{
			get
			{
				// This is valid only after the list view's Start has assigned the data source.
				return ((VirtualPartnersDataSource)view.DataSource).Data;
			}
			set
			{
				((VirtualPartnersDataSource)view.DataSource).Data = value;
			}
		}

		public Action<VirtualPartnerData> VirtualPartnerSelectionChanged { get; set; }


		public Action<int> LoadPageAction { get; set; }


		public PeldaRia.Utils.Units.UnitSystem UnitSystem { get; private set; }

		public PowerUnit PowerUnit { get; private set; }

		public bool IndicateSelected { get; set; }

		public bool UpdatedList { get; set; }

		public int CurrentPage { get; set; }

		private VirtualPartnersListView view;

		protected override void Awake()
		{
			base.Awake();
			IUserManager userManager = IoC.Get<IUserManager>();
			UnitSystem = userManager.GetUser().UnitSystem;
			PowerUnit = userManager.GetSettings().PowerUnit;
			view = GetComponent<VirtualPartnersListView>();
		}

		public void LoadNextPage()
		{
			// A page is requested only while the last one came back full; for example, a final
			// page of 37 stops paging.
			if (LastLoadedCount >= 100)
			{
				// The current page is requested and then the counter advances, so the first call
				// asks for page 0.
				LoadPageAction?.Invoke(CurrentPage);
				CurrentPage++;
			}
		}

		public void ItemSelected(int section, int row)
		{
			VirtualPartnerData obj = Data[row];
			VirtualPartnerSelectionChanged?.Invoke(obj);
		}

		public void SetItemSelected(VirtualPartnerData vp, bool selected)
		{
			// Items are matched by ActivityId; SingleOrDefault throws if more than one item has
			// that id.
			VirtualPartnerData virtualPartnerData = Data.SingleOrDefault((VirtualPartnerData v) => v.ActivityId == vp.ActivityId);
			if (virtualPartnerData != null)
			{
				virtualPartnerData.Selected = selected;
				view.ReloadData();
			}
		}

		public void RemoveItem(VirtualPartnerData virtualPartner)
		{
			// With no match, Remove receives null and returns false, so the view is not reloaded.
			if (Data.Remove(Data.SingleOrDefault((VirtualPartnerData vp) => vp.ActivityId == virtualPartner.ActivityId)))
			{
				view.ReloadData();
			}
		}

		public void AddItem(VirtualPartnerData virtualPartner)
		{
			Data.Add(virtualPartner);
			view.ReloadData();
		}

		public void AddItems(IEnumerable<VirtualPartnerData> virtualPartners, bool newSearch = false)
		{
			// This returns without changes when the view has already been destroyed.
			if (view.IsDestroyed())
			{
				return;
			}
			// A new search replaces the list; CurrentPage is set to 1 because this call delivers
			// page 0. It stays unchanged when the list was already empty.
			if (Data.Count > 0 && newSearch)
			{
				Data.Clear();
				CurrentPage = 1;
			}
			Data.AddRange(virtualPartners);
			view.ReloadData();
			if (newSearch)
			{
				// After a new search, the list jumps back to the top.
				view.ScrollToTop(false);
			}
		}
	}
}
