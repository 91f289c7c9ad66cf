/*
 * Clickable card for one ride mode: a 420x352 rounded rectangle that stacks an icon, a title and a
 * description. Set fills the content and requests layout. Enable and Disable switch interactivity,
 * background and text colours and replace the description. Initialize calls Enable with an empty
 * description, so a new card starts interactive in its blue enabled style.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
public class RideModeSelectionView : UIButton
{
    private const int ViewWidth = 420;
    private const int ViewHeight = 352;
    private const int SideInset = 28;
    private const int VerticalInset = 40;
    private UILabel titleLabel;
    private UIImage icon;
    private UILabel descriptionLabel;
    
    protected override void Initialize()
    {
        base.Initialize();
        
        Size = new Vector2(ViewWidth, ViewHeight);
        SetCornerRadius(16);
        BackgroundColor = Colors.Blue;
        
        icon = UIRect.Create<UIImage>(transform);
        icon.name = "icon";
        icon.Color = Colors.Black;

        titleLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
        titleLabel.name = "titleLabel";
        titleLabel.Alignment = TextAnchor.MiddleCenter;
        descriptionLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
        descriptionLabel.name = "descriptionLabel";
        descriptionLabel.Alignment = TextAnchor.MiddleCenter;

        Enable(string.Empty);

        AddComponent<MouseOverPointer>();
    }

    protected override void LayoutChildren()
    {
        base.LayoutChildren();
        icon.CenterX = Width / 2;
        icon.Top = VerticalInset;
        
        // The title spans the card minus the 28-unit side insets, 364 units on the default card,
        // and sits 20 units under the icon.
        titleLabel.Size = new Vector2(Width - SideInset*2, 24);
        titleLabel.Top = icon.Bottom + 20;
        titleLabel.CenterX = Width / 2;
        
        descriptionLabel.TrimSize(Width - SideInset*2);
        // The description is centred halfway between the title's bottom and the card's bottom,
        // e.g. a title bottom of 200 on a 352-high card gives 276.
        descriptionLabel.CenterY = ((Height + titleLabel.Bottom)*0.5f);
        descriptionLabel.CenterX = Width/2;
    }

    public void Set(Sprite iconSprite, string rideModeName, string description)
    {
        icon.Sprite = iconSprite;
        // The icon is sized to half its native pixels, and LayoutChildren centres it 40 units from
        // the top.
        icon.Size = icon.NativeSize / 2;
        titleLabel.Text = rideModeName;
        descriptionLabel.Text = description;
        NeedsLayoutChildren = true;
    }

    public void Disable(string description)
    {
        Interactable = false;
        BackgroundColor = Colors.Black80;
        // Disabling greys all three elements together, and Enable sets them back to black.
        descriptionLabel.Color = titleLabel.Color = icon.Color = Colors.White80;
        descriptionLabel.Text = description;
    }

    public void Enable(string description)
    {
        Interactable = true;
        BackgroundColor = Colors.Blue;
        descriptionLabel.Color = icon.Color = titleLabel.Color = Colors.Black;
        descriptionLabel.Text = description;
    }
}
}
