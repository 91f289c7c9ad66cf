/*
 * Mobile variant that shrinks both mode cards to 90 percent, e.g. 420x352 becomes 378x316.8. It
 * then re-applies their side-by-side placement with the same 24-unit centre gap at Top 100 and
 * shortens the quick-settings strip to 120 units at the bottom.
 */
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
public class RideModeSelectionScreenMobile : RideModeSelectionScreenBase
{
    protected override void LayoutChildren()
    {
        base.LayoutChildren();
        trainingView.Height *= 0.9f;
        trainingView.Width *= 0.9f;
        timeTrialView.Height *= 0.9f;
        timeTrialView.Width *= 0.9f;
        
        trainingView.NeedsLayoutChildren = true;
        timeTrialView.NeedsLayoutChildren = true;
        
        trainingView.Right = Width/2 - 12;
        timeTrialView.Left = Width/2 + 12;
        
        trainingView.Top = 100;
        timeTrialView.Top = 100;
        
        quickSettingsView.Height = 120;
        quickSettingsView.Bottom = Bottom;
    }
}
}
