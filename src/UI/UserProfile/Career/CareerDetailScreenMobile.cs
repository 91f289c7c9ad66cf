/*
 * Mobile career detail screen that uses the base screen unchanged.
 */
using Sydenor.UI.Common.Navigation;
using UnityEngine.SceneManagement;

namespace Sydenor.UI.UserProfile.Career
{
    public class CareerDetailScreenMobile : CareerDetailScreenBase
    {
    }
}
