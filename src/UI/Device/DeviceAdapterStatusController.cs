using Caliburn.Micro;
using PeldaRia.UI;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using UnityEngine;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Watches the Bluetooth and ANT interfaces of the device adapter on the screen it is added to
    /// and shows the matching info dialog in the screen's dialogs view when one stops being ready.
    /// </summary>
    public class DeviceAdapterStatusController : MonoBehaviour
    {
        private DeviceSetManager deviceSetManager;
        private DeviceAdapterState bleState;
        private DeviceAdapterState antState;

        private void Awake()
        {
            deviceSetManager = IoC.Get<DeviceSetManager>();
            bleState = GetState(ConnectionInterface.BLE);
            antState = GetState(ConnectionInterface.ANT);
        }

        private void Update()
        {
            var ble = GetState(ConnectionInterface.BLE);
            if (ble != bleState && bleState == DeviceAdapterState.On)
            {
                ShowDialog<BluetoothInfoDialog>();
            }
            bleState = ble;

            var ant = GetState(ConnectionInterface.ANT);
            if (ant != antState && antState == DeviceAdapterState.On)
            {
                ShowDialog<AntInfoDialog>();
            }
            antState = ant;
        }

        private DeviceAdapterState GetState(ConnectionInterface connectionInterface)
        {
            return deviceSetManager.DeviceAdapter?.GetState(connectionInterface) ?? DeviceAdapterState.Unknown;
        }

        private void ShowDialog<T>() where T : BaseDialog
        {
            var dialogsView = GetComponentInChildren<DialogsView>();
            if (dialogsView != null)
            {
                dialogsView.ShowDialog<T>();
            }
        }
    }
}
