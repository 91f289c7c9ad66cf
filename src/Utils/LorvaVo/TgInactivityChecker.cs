/*
 * Quits the application once no touch input and no trainer output has been seen for a set timeout.
 * Awake fetches the device set manager from the IoC container, and Start stamps lastActive with
 * the current clock time. Each Update frame checks touches first, then trainer readings. Any
 * activity refreshes lastActive and skips the timeout test for that frame. Only when both checks
 * fail does it compare the elapsed seconds with the timeout and call ApplicationUtils.Quit(0).
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.DeviceSet;
using PeldaRia.Configurations;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.Utils.LorvaVo
{
    /// <summary>
    /// Quits app after a period of inactivity
    /// </summary>
    public class TgInactivityChecker : MonoBehaviourWithLog
    {
        /// <summary>
        /// The timeout is one minute in debug builds and ten minutes otherwise, chosen once when
        /// the type is initialised.
        /// </summary>
        private static readonly TimeSpan InactivityTimeout =
            BuildConfig.GetInstance().IsDebug ?
            TimeSpan.FromMinutes(1) : TimeSpan.FromMinutes(10);

        private DeviceSetManager deviceSetManager;
        private TimeSpan lastActive;

        private void Awake()
        {
            deviceSetManager = IoC.Get<DeviceSetManager>(null);
        }

        private void Start()
        {
            lastActive = Clock.Now;
        }

        private void Update()
        {
            if (CheckInputActivity()) return;
            if (CheckTrainerActivity()) return;

            // Quit after inactivity timeout
            if (Clock.SecondsSince(lastActive) > InactivityTimeout.TotalSeconds)
            {
                log.Info("Quitting due to inactivity");
                ApplicationUtils.Quit(0);
            }
        }

        // Check and record user activity
        private bool CheckInputActivity()
        {
            if (Input.touchCount > 0)
            {
                lastActive = Clock.Now;
                return true;
            }

            return false;
        }

        // Check and record trainer activity
        private bool CheckTrainerActivity()
        {
            // If the manager, a device set or its current value is missing, the null-conditional
            // chain yields null and the comparison is false. Missing hardware therefore counts as
            // inactivity instead of throwing. Run speed is only consulted when bike power is not
            // positive.
            if (deviceSetManager?.BikeDeviceSet?.CurrentValue(SydenorAttribute.Power)?.Value > 0)
            {
                lastActive = Clock.Now;
                return true;
            }
            else if (deviceSetManager?.RunDeviceSet?.CurrentValue(SydenorAttribute.Speed)?.Value > 0)
            {
                lastActive = Clock.Now;
                return true;
            }

            return false;
        }
    }
}
