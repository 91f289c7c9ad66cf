/*
 * Drives the scan screen from Unity's frame loop: Start turns off continue and starts the
 * adapter's scan, Update polls the adapter's found devices each frame, and OnClose stops the scan.
 * The filtered result is kept in foundDevices, which also feeds the list view as its data source,
 * so row numbers always index it. Picking a row creates a device through the adapter and hands it
 * to the card's controller; Continue passes that device to the device-set manager for this
 * screen's source type and closes the screen.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device.PlatformSpecific;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Scans while the screen is open and lists the found devices that can be the source of its
    /// type. The chosen one is shown in the selected-device card; continue sets it as that source
    /// (filling the other sources it can serve along) and closes the screen.
    /// </summary>
    public class ScanDevicesScreenController : BaseScreenController, IListViewDataSource
    {
        /// <summary>
        /// Shared by the recycled-item lookup and new items, so rows are reused instead of rebuilt.
        /// </summary>
        private const string ItemRecycleId = "ScannedDevice";
        private const float ItemHeight = 64f;

        private ScanDevicesScreenBase screen;
        private DeviceSetManager deviceSetManager;
        private DeviceSourceType sourceType;
        /// <summary>
        /// Replaced as a whole, never changed in place, when the filtered scan result differs; rows
        /// and selections index the list as it was last reloaded.
        /// </summary>
        private List<DeviceInfo> foundDevices = new List<DeviceInfo>();
        /// <summary>
        /// Kept apart from selectedDevice so the picked row stays highlighted through Equals even
        /// when CreateDevice gave null.
        /// </summary>
        private DeviceInfo selectedInfo;
        /// <summary>
        /// Null while nothing is picked or when the adapter could not create the device; Continue
        /// then does nothing.
        /// </summary>
        private BaseDevice selectedDevice;

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("scan_devices");
            screen = GetComponent<ScanDevicesScreenBase>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            gameObject.AddComponent<DeviceAdapterStatusController>();
        }

        public void SetSourceType(DeviceSourceType type)
        {
            sourceType = type;
            // The card shows the assigned source of the same type whenever no device has been
            // picked.
            screen.SelectedDeviceView.Controller.SetSourceType(type);
        }

        protected override void Start()
        {
            base.Start();

            // The card lays out its InfoView only while it is still the card's child, so a mobile
            // screen holding this reference can place it elsewhere.
            if (screen is ScanDevicesScreenMobile mobile)
            {
                mobile.InfoView = screen.SelectedDeviceView.InfoView;
            }

            // Continue stays off until ItemSelected gets a device.
            screen.SetContinueEnabled(false);
            deviceSetManager.DeviceAdapter.StartScan();
        }

        protected void Update()
        {
            // HasFlag keeps a device only if its supported types contain every bit of sourceType,
            // so a device supporting this type and others is listed.
            var found = deviceSetManager.DeviceAdapter.FoundDevices
                .Where(info => info.SupportedSourceTypes.HasFlag(sourceType))
                .ToList();
            // SequenceEqual compares in order using DeviceInfo's equality, so the list reloads
            // only when a device appears, leaves or changes place, not every frame.
            if (!found.SequenceEqual(foundDevices))
            {
                foundDevices = found;
                screen.ScannedDevicesListView.ReloadData();
            }
        }

        public override void OnClose()
        {
            base.OnClose();
            // Stops the scan begun in Start.
            deviceSetManager.DeviceAdapter.StopScan();
            deviceSetManager.ReleaseRemovedDevices();
            deviceSetManager.UpdateCrashReports();
        }

        public void ItemSelected(int section, int row)
        {
            // The section is ignored because there is only one; picking a row, even the same one
            // again, creates a new device from the adapter.
            selectedInfo = foundDevices[row];
            selectedDevice = deviceSetManager.DeviceAdapter.CreateDevice(selectedInfo);
            screen.SelectedDeviceView.Controller.SetDevice(selectedDevice);
            // A null device leaves continue off, and Continue's own check covers the same case.
            screen.SetContinueEnabled(selectedDevice != null);
            // Reloaded so the rows, through UpdateItem, move the highlight to the new
            // selectedInfo.
            screen.ScannedDevicesListView.ReloadData();
        }

        public void Continue()
        {
            if (selectedDevice == null)
            {
                return;
            }

            deviceSetManager.SetSource(sourceType, selectedDevice);
            screen.Close();
        }

        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            return foundDevices.Count;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            autoDestroy = false;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0f;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // Reuses a row the list recycled under ItemRecycleId; only a newly made row needs the
            // id, after which later lookups find it.
            var item = (ScannedDeviceListViewItem)listView.GetRecycledItem(ItemRecycleId);
            if (item == null)
            {
                item = UIRect.Create<ScannedDeviceListViewItem>(listView.transform);
                item.RecycleId = ItemRecycleId;
            }

            // Recycled rows are renamed so the name always matches the row they now show.
            item.name = "ScannedDevice" + row;
            UpdateItem(item, row);
            return item;
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return ItemHeight;
        }

        public void UpdateItem(UIListView listView, int section, int row)
        {
            // Refreshes only a row on screen; other rows are filled when GetItem builds them.
            var item = listView.GetVisibleItem(new ListViewPath(section, row)) as ScannedDeviceListViewItem;
            if (item != null)
            {
                UpdateItem(item, row);
            }
        }

        private void UpdateItem(ScannedDeviceListViewItem item, int row)
        {
            var info = foundDevices[row];
            // Signal strength is read from the adapter by address on every fill, so it stays
            // current as rows refresh.
            item.Set(info.Name, deviceSetManager.DeviceAdapter.SignalStrength(info.Address), info.Equals(selectedInfo));
        }
    }
}
