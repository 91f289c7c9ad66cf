/*
 * Controller behind the ride-mode selection screen. It pushes the settings and virtual-partner
 * screens, decides whether time trial is allowed, and queries the saved personal best and the
 * chosen virtual partners for RouteId through a VirtualPartnerManager built on the user manager.
 * Awake resolves the user manager from the IoC container and caches sibling components, and the
 * other methods rely on those fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.UI.Dashboard.VirtualPartners;
using Sydenor.UI.Menu.Settings;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
public class RideModeSelectionScreenController : ScreenController
{
    private IUserManager userManager;
    private RideModeSelectionScreenBase screen;
    private VirtualPartnersQuickSettingsView virtualPartnersQuickSettingsView;
    private VirtualPartnerManager virtualPartnerManager;

    public int RouteId { get; set; }

    protected override void Awake()
    {
        base.Awake();
        userManager = IoC.Get<IUserManager>();
        screen = GetComponent<RideModeSelectionScreenBase>();
        virtualPartnersQuickSettingsView = GetComponent<VirtualPartnersQuickSettingsView>();
        virtualPartnerManager = new VirtualPartnerManager(userManager);
    }

    public void ShowSettings()
    {
        SettingsScreenBase settingsScreen = SettingsScreenBase.CreateScreen();
        ScreensController.Push(settingsScreen);
    }

    public void UpdateTimeTrialAvailability()
    {
        // Time trial is enabled only when the reality level equals exactly 1; any other value,
        // e.g. 0.5, disables it.
        if (!userManager.GetSettings().RealityLevel.Equals(1f))
        {
            screen.DisableTimeTrial();
        }
        else
        {
            screen.EnableTimeTrial(userManager.GetSettings().SelectedSportProfile);
        }
    }

    public async Task<bool> PersonalBestExists(int routeId)
    {
        // CancellationToken.None means the load cannot be cancelled; a null result counts as no
        // personal best.
        Backend.Route.VirtualPartner.VirtualPartnerData pb =
            await virtualPartnerManager.LoadPersonalBest(routeId, CancellationToken.None);

        return pb != null;
    }

    public void ShowVirtualPartners()
    {
        var screen = VirtualPartnersScreenBase.CreateScreen();
        screen.Controller.SelectedRouteId = RouteId;
        // When the virtual partners screen closes, the count shown here is reloaded for the same
        // route.
        screen.Controller.OnScreenClose = UpdateVirtualPartnerCount;
        ScreensController.Push(screen);
    }

    public void UpdateVirtualPartnerCount()
    {
        IReadOnlyList<Backend.Route.VirtualPartner.VirtualPartnerData> ghosts = virtualPartnerManager.LoadChosenVirtualPartners(RouteId);
        
        // A null list is shown as a count of 0.
        virtualPartnersQuickSettingsView.UpdateVirtualPartnerCount(ghosts?.Count() ?? 0);
    }
}
}
