/*
 * Feeds a list view from a public list of partner data as one section with no headers and fixed
 * 80-unit rows. Each row reuses a recycled VirtualPartnerView when one is available. The selection
 * highlight and the power display mode come from values fixed in the constructor.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User.Settings;
using Sydenor.Utils;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersDataSource : IListViewDataSource
	{
		/// <summary>
		/// The row index maps directly onto this list; the controller reads, replaces and edits it
		/// and then reloads the view.
		/// </summary>
		public List<VirtualPartnerData> Data = new List<VirtualPartnerData>();

		private const string RecycleId = "VirtualPartnerView";

		private UnitSystem unitSystem;

		private PowerUnit powerUnit;

		private bool indicateSelected;

		public VirtualPartnersDataSource(UnitSystem unitSystem, PowerUnit powerUnit, bool indicateSelected)
		{
			this.unitSystem = unitSystem;
			this.powerUnit = powerUnit;
			this.indicateSelected = indicateSelected;
		}

		public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
		{
			// No header is ever returned, matching the zero header height below.
			autoDestroy = true;
			return null;
		}

		public float GetHeaderHeight(UIListView listView, int section)
		{
			return 0f;
		}

		public UIListViewItem GetItem(UIListView listView, int section, int row)
		{
			VirtualPartnerData virtualPartnerData = Data[row];
			// A recycled row is reused when the list has one under this id; otherwise a new one is
			// created and tagged so it can be recycled later.
			VirtualPartnerView virtualPartnerView = (VirtualPartnerView)listView.GetRecycledItem("VirtualPartnerView");
			if (virtualPartnerView == null)
			{
				virtualPartnerView = UIRect.Create<VirtualPartnerView>(listView.transform);
				virtualPartnerView.RecycleId = "VirtualPartnerView";
			}
			// The highlight is drawn only when the row is selected and highlighting was enabled at
			// construction.
			if (virtualPartnerData.Selected && indicateSelected)
			{
				virtualPartnerView.BorderColor = Colors.Yellow;
				virtualPartnerView.BorderWidth = 2f;
				virtualPartnerView.BackgroundColor = Colors.Yellow8;
			}
			else
			{
				// The border is reset explicitly because a recycled view may still carry the
				// highlight from an earlier selected row.
				virtualPartnerView.BorderWidth = 0f;
				// Even rows get the dark tint and odd rows are clear, so row 0 is tinted and row 1
				// is not.
				virtualPartnerView.BackgroundColor = ((row % 2 != 1) ? Colors.Black25 : Colors.Clear);
			}
			virtualPartnerView.SetName(virtualPartnerData.UserName);
			virtualPartnerView.SetAvatar(virtualPartnerData.UserAvatarUrl);
			virtualPartnerView.SetTime(virtualPartnerData.Duration.TotalSeconds);
			// The W/kg unit shows average power per kg; any other power unit shows the user's FTP.
			if (powerUnit == PowerUnit.WattPerKg)
			{
				virtualPartnerView.SetPower(virtualPartnerData.AveragePowerPerKg);
			}
			else
			{
				virtualPartnerView.SetFtp(virtualPartnerData.UserFtp);
			}
			return virtualPartnerView;
		}

		public float GetItemHeight(UIListView listView, int section, int row)
		{
			// This matches VirtualPartnerView.ViewHeight.
			return 80f;
		}

		public int GetRowCount(UIListView listView, int section)
		{
			return Data.Count;
		}

		public int GetSectionCount(UIListView listView)
		{
			return 1;
		}

		public void UpdateItem(UIListView listView, int section, int row)
		{
		}
	}
}
