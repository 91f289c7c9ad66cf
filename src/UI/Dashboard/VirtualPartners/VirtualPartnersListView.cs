/*
 * Shows a paged, scrollable list of virtual partners. The view adds its controller in Awake and
 * creates the data source from the controller's unit settings in Start, then asks for the first
 * page. Update asks for the next page each time the user reaches the bottom of the list.
 */
using PeldaRia.UI.ListView;
using Sydenor.UI.Factories;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersListView : UIListView
	{
		/// <summary>
		/// This starts true, so no page is requested until the user has scrolled away from the
		/// bottom once.
		/// </summary>
		private bool endOfListTriggered = true;

		public VirtualPartnersListViewController Controller { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			Controller = this.AddComponent<VirtualPartnersListViewController>();
		}

		protected override void Start()
		{
			base.Start();
			DataSource = new VirtualPartnersDataSource(Controller.UnitSystem, Controller.PowerUnit, Controller.IndicateSelected);
			Controller.LoadNextPage();
		}

		protected override void Update()
		{
			base.Update();
			// Bottom detection is skipped until the controller's UpdatedList flag has been set.
			if (!Controller.UpdatedList)
			{
				return;
			}
			// A normalized y of 0 is the bottom of a Unity ScrollRect; the flag lets each arrival
			// at the bottom request just one page, and moving up re-arms it.
			if (ScrollRectComponent.normalizedPosition.y < float.Epsilon && !endOfListTriggered)
			{
				Controller.LoadNextPage();
				endOfListTriggered = true;
			}
			else if (ScrollRectComponent.normalizedPosition.y > float.Epsilon && endOfListTriggered)
			{
				endOfListTriggered = false;
			}
		}

		protected override void Initialize()
		{
			base.Initialize();
			OnItemSelected.AddListener(Controller.ItemSelected);
			SetScrollbarThickness(6f);
			ScrollViewFactory.SetStyle(this);
		}

		protected override void OnDestroy()
		{
			// This removes the listener added in Initialize.
			OnItemSelected.RemoveListener(Controller.ItemSelected);
		}
	}
}
