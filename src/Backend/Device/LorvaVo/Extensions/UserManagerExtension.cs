using System.Linq;
using PeldaRia.Configurations;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Device.LorvaVo.Extensions
{
    public static class UserManagerExtension
    {
        /// <summary>
        /// In the partner app the partner's device decides the sport: a bike selects cycling, a
        /// treadmill running. Elsewhere, or without such a device, the settings stay as they are.
        /// </summary>
        public static void UpdateUserSettingByDeviceType(this IUserManager userManager, IDeviceAdapter deviceAdapter, IBuildConfig buildConfig)
        {
            if (userManager == null || deviceAdapter == null || buildConfig == null || !buildConfig.IsLorvavoApp)
            {
                return;
            }

            var device = deviceAdapter.GetDevices().OfType<LorvaVoDevice>().FirstOrDefault();
            if (device == null)
            {
                return;
            }

            ((IDataEditable<UserSettingsData>)userManager).SaveIf(settings =>
            {
                if (settings.SelectedSportProfile == device.SportProfile)
                {
                    return false;
                }

                settings.SelectedSportProfile = device.SportProfile;
                return true;
            });
        }
    }
}
