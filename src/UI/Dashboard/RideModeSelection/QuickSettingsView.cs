/*
 * Lays out the ride-mode quick settings as a tinted strip of four 198 by 80 panels that a
 * horizontal layout group places side by side, 24 apart and centred. Callers pass route data and a
 * callback in through Set. ShowPROption decides whether the compare panel, hidden at creation,
 * appears.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
    public class QuickSettingsView : UIView
    {
        public VirtualPartnersQuickSettingsView VirtualPartnersView { get; private set; }
        public RealityLevelQuickSettingsView RealityLevelView { get; private set; }
        public GhostRidersQuickSettingsView GhostRidersView { get; private set; }
        public CompareWithPRQuickSettingsView CompareWithPRView { get; private set; }
        private UnityEngine.UI.HorizontalLayoutGroup layout;
        
        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.White15;
            
            layout = AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();

            VirtualPartnersView = UIRect.Create<VirtualPartnersQuickSettingsView>(transform, "VirtualPartnersView");
            VirtualPartnersView.Size = new Vector2(198, 80);

            GhostRidersView = UIRect.Create<GhostRidersQuickSettingsView>(transform, "GhostRidersView");
            GhostRidersView.Size = new Vector2(198, 80);
            
            RealityLevelView = UIRect.Create<RealityLevelQuickSettingsView>(transform, "RealityLevelView");
            RealityLevelView.Size = new Vector2(198, 80);
            
            CompareWithPRView = UIRect.Create<CompareWithPRQuickSettingsView>(transform, "CompareWithPRView");
            CompareWithPRView.Size = new Vector2(198, 80);
            CompareWithPRView.Active = false;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The group keeps each child's own size and neither resizes nor stretches it, so the
            // 198 by 80 sizes set in Initialize hold.
            layout.childControlWidth = false;
            layout.childControlHeight = false;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.spacing = 24;
            layout.childAlignment = TextAnchor.MiddleCenter;
        }

        public void Set(int routeId, System.Action timeTrialAvailabilityAction)
        {
            VirtualPartnersView.Set(routeId);
            // The reality-level controller invokes this callback in its Start and after every
            // level change.
            RealityLevelView.Controller.UpdateTimeTrialAvailabilityAction = timeTrialAvailabilityAction;
        }

        public void ShowPROption(bool pbExists)
        {
            // The panel starts inactive in Initialize, so the compare option stays hidden until a
            // caller passes true.
            CompareWithPRView.Active = pbExists;
        }
    }
}
