using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	/// <summary>
	/// Drives the virtual partners screen for SelectedRouteId: the chosen partners (kept per route
	/// by the VirtualPartnerManager) and the pages of available partners for the current filter
	/// and order. Selecting an available partner adds it to the chosen ones, selecting it again
	/// removes it; every change is saved at once. OnScreenClose is called when the screen closes.
	/// </summary>
	public class VirtualPartnersScreenController : ScreenController
	{
		private VirtualPartnerManager virtualPartnerManager;

		private VirtualPartnersScreenBase screen;

		private string searchText;

		private VirtualPartnerOrderBy orderBy = VirtualPartnerOrderBy.Time;

		private VirtualPartnerOrderDirection orderDirection = VirtualPartnerOrderDirection.Ascending;

		public int SelectedRouteId { get; set; }

		public Action OnScreenClose { get; set; }

		protected override void Awake()
		{
			base.Awake();
			virtualPartnerManager = new VirtualPartnerManager(IoC.Get<IUserManager>());
			screen = GetComponent<VirtualPartnersScreenBase>();
		}

		protected override void Start()
		{
			base.Start();
			IReadOnlyList<VirtualPartnerData> chosen = virtualPartnerManager.LoadChosenVirtualPartners(SelectedRouteId);
			if (chosen != null)
			{
				screen.SelectedList.Controller.AddItems(chosen);
			}
		}

		public override void OnClose()
		{
			base.OnClose();
			OnScreenClose?.Invoke();
		}

		public void Order(VirtualPartnerOrderBy newOrderBy, VirtualPartnerOrderDirection newOrderDirection)
		{
			orderBy = newOrderBy;
			orderDirection = newOrderDirection;
			LoadPage(0);
		}

		public void Search(string text)
		{
			searchText = text;
			LoadPage(0);
		}

		/// <summary>
		/// Page 0 starts a new search and replaces the list; later pages are appended.
		/// </summary>
		public async void LoadPage(int page)
		{
			VirtualPartnersListViewController listController = screen.AvailableList.Controller;
			VirtualPartnerFilter filter = VirtualPartnerFilterHelper.Create(searchText, orderBy, orderDirection);
			IReadOnlyList<VirtualPartnerData> partners;
			try
			{
				partners = await VirtualPartnerManager.GetVirtualPartners(SelectedRouteId, filter, VirtualPartnersListViewController.PageSize, page * VirtualPartnersListViewController.PageSize);
			}
			catch (Exception e)
			{
				log.Warn(e, "Loading virtual partners failed: " + e.Message);
				screen.ShowError(I18n.Dashboard.Get("downloadingVirtualPartnersFailedErrorMessage"));
				return;
			}
			if (screen.IsDestroyed())
			{
				return;
			}

			List<VirtualPartnerData> chosen = screen.SelectedList.Controller.Data;
			foreach (VirtualPartnerData partner in partners)
			{
				partner.Selected = chosen.Any(c => c.ActivityId == partner.ActivityId);
			}
			listController.LastLoadedCount = partners.Count;
			listController.AddItems(partners, page == 0);
			listController.UpdatedList = true;
		}

		public void ToggleSelection(VirtualPartnerData partner)
		{
			VirtualPartnersListViewController chosen = screen.SelectedList.Controller;
			bool selected = chosen.Data.Any(c => c.ActivityId == partner.ActivityId);
			if (selected)
			{
				chosen.RemoveItem(partner);
			}
			else
			{
				chosen.AddItem(partner);
			}
			screen.AvailableList.Controller.SetItemSelected(partner, !selected);
			virtualPartnerManager.SaveChosenVirtualPartners(SelectedRouteId, chosen.Data);
		}
	}
}
