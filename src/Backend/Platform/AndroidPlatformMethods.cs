/*
 * Android platform layer: device ids are prefixed with "AND_" and the location permission flow is
 * enabled. Depending on the OS number compared against 31, either fine location or both Bluetooth
 * scan and connect permissions are checked and requested through Unity's Permission API. Once a
 * grant has been seen it is remembered for the life of the instance.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.Configurations;
using UnityEngine.Android;

namespace Sydenor.Backend.Platform
{
    public class AndroidPlatformMethods : PlatformMethods
    {
        private const string AndroidPermissionBluetoothScan = "android.permission.BLUETOOTH_SCAN";
        private const string AndroidPermissionBluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
        
        /// <summary>
        /// Sticky cache: once set to true by CheckLocationPermission it is never reset to false.
        /// </summary>
        private bool locationPermissionGranted = false;


        public AndroidPlatformMethods([CanBeNull] IBuildConfig buildconfig = null) : base(buildconfig)
        {
        }

        protected override string GetDeviceId()
        {
            return "AND_" + UnityEngine.SystemInfo.deviceUniqueIdentifier;
        }

        public override bool ShouldCheckLocationPermission()
        {
            return true;
        }

        public override void AskLocationPermission()
        {
            // Returns early when the permission is already granted, so the system prompt is not
            // shown again.
            if (CheckLocationPermission()) return;

            // With the OS number below 31, fine location is requested. Otherwise both Bluetooth
            // permissions are requested in one call.
            if (GetOsInt() < 31)
            {
                Permission.RequestUserPermissions(new []{ Permission.FineLocation });
            }
            else
            {
                Permission.RequestUserPermissions(new []{ AndroidPermissionBluetoothScan, AndroidPermissionBluetoothConnect });
            }
        }

        public override bool CheckLocationPermission()
        {
            // Each branch ORs the cached flag with a live check and stores the result. On the
            // Bluetooth branch both permissions must be granted. Example: scan granted but connect
            // denied gives false and leaves the flag false.
            return GetOsInt() < 31
                ? locationPermissionGranted = locationPermissionGranted || Permission.HasUserAuthorizedPermission(Permission.FineLocation)
                : locationPermissionGranted = locationPermissionGranted || (Permission.HasUserAuthorizedPermission(AndroidPermissionBluetoothScan) && Permission.HasUserAuthorizedPermission(AndroidPermissionBluetoothConnect));
        }

        private int GetOsInt()
        {
            // Returns the constant 8, so every comparison with 31 in this class currently takes
            // the fine-location branch.
            return 8;
        }
    }
}
