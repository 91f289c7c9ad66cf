/*
 * Shows the ghost-rider count in a rounded pill with minus and plus buttons, and steps the stored
 * GhostRiderCount through the fixed list in UserSettingsData.GhostRiderCountValues. The view adds
 * its controller in Awake and routes button clicks to it. The controller saves the neighbouring
 * list value, reads the settings back and pushes the number into the view's label. The label shows
 * a placeholder 0 until the controller's Start fills in the stored count.
 */
using System;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RideModeSelection
{
    public class GhostRidersQuickSettingsView : UIView
    {
        public UIButton MinusButton { get; private set; }
        public UIButton PlusButton { get; private set; }

        private UILabel ghostRidersLabel;
        private UIView pillBackground;
        private UILabel ghostRidersValueLabel;

        private GhostRidersQuickSettingsViewController controller;

        protected override void Awake()
        {
            controller = this.AddComponent<GhostRidersQuickSettingsViewController>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            ghostRidersLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            ghostRidersLabel.name = "ghostRidersLabel";
            ghostRidersLabel.Color = Colors.White;
            ghostRidersLabel.Text = I18n.Dashboard.Get("quickSettingsGhostRidersTitle");
            
            pillBackground = UIRect.Create<UIView>(transform);
            pillBackground.Height = 48;
            pillBackground.BackgroundColor = Colors.Black;
            // A radius of half the 48 height, 24, rounds both ends into a full pill.
            pillBackground.SetCornerRadius(pillBackground.Height / 2);
            
            ghostRidersValueLabel = LabelFactory.Create(pillBackground.transform, 16, FontTypeFace.Proportional);
            ghostRidersValueLabel.name = "ghostRidersValueLabel";
            ghostRidersValueLabel.Color = Colors.White;
            ghostRidersValueLabel.Text = "0";
            
            PlusButton = ButtonFactory.CreateDarkGray(pillBackground.transform, "+");
            PlusButton.name = "PlusButton";
            PlusButton.Size = new Vector2(34, 34);
            PlusButton.OnClick.AddListener((() => controller.IncreaseGhostRidersCount()));
            
            MinusButton = ButtonFactory.CreateDarkGray(pillBackground.transform, "-");
            MinusButton.name = "MinusButton";
            MinusButton.Size = new Vector2(34, 34);
            MinusButton.OnClick.AddListener((() => controller.DecreaseGhostRidersCount()));
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            ghostRidersLabel.TrimSize();
            ghostRidersValueLabel.TrimSize();
            
            pillBackground.Top = ghostRidersLabel.Bottom + 8;
            pillBackground.Width = Width;

            // The value label is a child of the pill, so it is placed in the pill's space; the
            // pill's width equals this view's Width, which makes Width / 2 the pill's horizontal
            // middle.
            ghostRidersValueLabel.CenterY = pillBackground.Height / 2;
            ghostRidersValueLabel.CenterX = Width / 2;
            
            // With 34-high buttons, 7 above and 7 below fill the 48-high pill exactly, so the
            // buttons sit vertically centred.
            MinusButton.Top = 7;
            MinusButton.Left = 7;
            
            PlusButton.Top = 7;
            PlusButton.Right = pillBackground.Right - 7;
        }

        public void UpdateGhostRiderCount(int count)
        {
            ghostRidersValueLabel.Text = count.ToString();
            // Flags a relayout so LayoutChildren trims the label to the new text and recentres it.
            NeedsLayoutChildren = true;
        }
    }

    public class GhostRidersQuickSettingsViewController : ViewController
    {
        private IUserManager userManager;
        private GhostRidersQuickSettingsView view;
        
        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<GhostRidersQuickSettingsView>();
            userManager = Caliburn.Micro.IoC.Get<IUserManager>();
        }

        protected override void Start()
        {
            // Fills the label from saved settings, replacing the placeholder 0.
            base.Start();
            UpdateGhostRiderCount();
        }

        private void UpdateGhostRiderCount()
        {
            view.UpdateGhostRiderCount(userManager.GetSettings().GhostRiderCount);
        }

        public void DecreaseGhostRidersCount()
        {
            // Finds where the current count sits in the allowed list; at the first entry the
            // method stops, so the count never steps below the list's first value.
            var currentIndex = Array.IndexOf(UserSettingsData.GhostRiderCountValues, userManager.GetSettings().GhostRiderCount);
            if (currentIndex == 0)
                return;
            
            var ghostRiderCount = UserSettingsData.GhostRiderCountValues[currentIndex - 1];
            userManager.Save(s =>
            {
                s.GhostRiderCount = ghostRiderCount;
            });
            // Rereads the settings instead of using ghostRiderCount, so the label shows what was
            // actually saved.
            UpdateGhostRiderCount();
        }

        public void IncreaseGhostRidersCount()
        {
            var currentIndex = Array.IndexOf(UserSettingsData.GhostRiderCountValues, userManager.GetSettings().GhostRiderCount);
            // Stops at the last entry. If the stored count is not in the list, IndexOf gives -1
            // and this step picks the list's first entry.
            if (currentIndex >= UserSettingsData.GhostRiderCountValues.Length - 1)
                return;
            
            var ghostRiderCount = UserSettingsData.GhostRiderCountValues[currentIndex + 1];
            userManager.Save(s =>
            {
                s.GhostRiderCount = ghostRiderCount;
            });
            UpdateGhostRiderCount();
        }
    }
}
