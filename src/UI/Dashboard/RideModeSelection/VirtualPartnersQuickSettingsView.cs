/*
 * Quick-settings row showing how many virtual partners are chosen for a route: a caption above a
 * rounded black pill that holds the count and an edit button. Awake adds a
 * RideModeSelectionScreenController to this view's own object. Set gives that controller the route
 * and asks it to reload the count, and the edit button opens the virtual partners screen through
 * it. UpdateVirtualPartnerCount writes the number and the button text and requests layout.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
public class VirtualPartnersQuickSettingsView : UIView
{
    private UILabel virtualPartnersLabel;
    private UIView pillBackground;
    private UILabel virtualPartnersValueLabel;
    public UIButton EditButton { get; private set; }
    private RideModeSelectionScreenController rideModeSelectionScreenController;

    protected override void Awake()
    {
        rideModeSelectionScreenController = AddComponent<RideModeSelectionScreenController>();
    }
    
    protected override void Initialize()
    {
        base.Initialize();

        virtualPartnersLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
        virtualPartnersLabel.name = "virtualPartnersLabel";
        virtualPartnersLabel.Color = Colors.White;
        virtualPartnersLabel.Text = I18n.Dashboard.Get("quickSettingsVirtualPartnersTitle");
        
        pillBackground = UIRect.Create<UIView>(transform, "pillBackground");
        pillBackground.Height = 48;
        pillBackground.BackgroundColor = Colors.Black;
        // The radius is half the 48-unit height, so the pill has fully round ends.
        pillBackground.SetCornerRadius(pillBackground.Height / 2);
        
        virtualPartnersValueLabel = LabelFactory.Create(pillBackground.transform, 16, FontTypeFace.Proportional);
        virtualPartnersValueLabel.name = "virtualPartnersValueLabel";
        virtualPartnersValueLabel.Color = Colors.White;
        virtualPartnersValueLabel.Text = 0.ToString();
        
        EditButton = ButtonFactory.CreateDarkGray(pillBackground.transform, I18n.Dashboard.Get("editButton"));
        EditButton.name = "EditButton";
        EditButton.Height = 34;
        EditButton.MinWidth = 71;
        EditButton.LeftInset = 20;
        EditButton.RightInset = 20;
        EditButton.SetCornerRadius(EditButton.Height / 2);
        // Opens the virtual partners screen for the route last given to Set.
        EditButton.OnClick.AddListener(rideModeSelectionScreenController.ShowVirtualPartners);
    }

    protected override void LayoutChildren()
    {
        base.LayoutChildren();

        virtualPartnersLabel.TrimSize();
        virtualPartnersValueLabel.TrimSize();
        
        // The pill starts 8 units below the caption and spans the full view width.
        pillBackground.Top = virtualPartnersLabel.Bottom + 8;
        pillBackground.Width = Width;
        
        virtualPartnersValueLabel.CenterY = pillBackground.Height / 2;
        virtualPartnersValueLabel.Left = 24;

        EditButton.Label.TrimSize();
        EditButton.SetPreferredWidth();
        // A 34-high button at Top 7 in the 48-high pill leaves 7 units above and below, and the
        // right inset matches that 7.
        EditButton.Top = 7;
        EditButton.Right = pillBackground.Right - 7;
    }

    public void UpdateVirtualPartnerCount(int count)
    {
        // A count of zero shows the edit label, and any positive count shows the change label.
        EditButton.Text = count > 0 ? I18n.Dashboard.Get("changeButton") : I18n.Dashboard.Get("editButton");
        virtualPartnersValueLabel.Text = count.ToString();
        NeedsLayoutChildren = true;
    }

    /// <summary>
    /// The route is stored on this view's controller before the reload because the count lookup
    /// reads RouteId.
    /// </summary>
    public void Set(int selectedRouteId)
    {
        rideModeSelectionScreenController.RouteId = selectedRouteId;
        rideModeSelectionScreenController.UpdateVirtualPartnerCount();
    }
}
}
