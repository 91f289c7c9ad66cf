/*
 * Refreshes the virtual-partner count once at startup: Awake finds the
 * RideModeSelectionScreenController on the same object, and Start asks it to reload the count for
 * its current route.
 */
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
public class VirtualPartnersQuickSettingsViewController : ViewController
{
    private RideModeSelectionScreenController rideModeSelectionController;

    protected override void Awake()
    {
        base.Awake();

        rideModeSelectionController = GetComponent<RideModeSelectionScreenController>();
    }

    protected override void Start()
    {
        base.Start();
        rideModeSelectionController.UpdateVirtualPartnerCount();
    }
}
}
