/*
 * Shows the reality level as a percentage in a pill with minus and plus buttons, and steps the
 * stored RealityLevel through UserSettingsData.RealityLevels. The view creates its controller in
 * Awake and exposes it, so an outer view can hand in UpdateTimeTrialAvailabilityAction. Each step
 * saves the neighbouring list value, rereads the settings to refresh the label, then runs that
 * callback so the caller can react to the new level.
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
    public class RealityLevelQuickSettingsView : UIView
    {
        public UIButton MinusButton { get; private set; }
        public UIButton PlusButton { get; private set; }
        public RealityLevelQuickSettingsViewController Controller { get; private set; }

        private UILabel realityLevelLabel;
        private UIView pillBackground;
        private UILabel realityLevelValueLabel;

        protected override void Awake()
        {
            Controller = AddComponent<RealityLevelQuickSettingsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            realityLevelLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            realityLevelLabel.name = "realityLevelLabel";
            realityLevelLabel.Color = Colors.White;
            realityLevelLabel.Text = I18n.Dashboard.Get("quickSettingsRealityLevelTitle");
            
            pillBackground = UIRect.Create<UIView>(transform);
            pillBackground.Height = 48;
            pillBackground.BackgroundColor = Colors.Black;
            // Half of the 48 height, 24, gives fully round ends.
            pillBackground.SetCornerRadius(pillBackground.Height / 2);
            
            realityLevelValueLabel = LabelFactory.Create(pillBackground.transform, 16, FontTypeFace.Proportional);
            realityLevelValueLabel.name = "realityLevelValueLabel";
            realityLevelValueLabel.Color = Colors.White;
            realityLevelValueLabel.Text = "0";
            
            PlusButton = ButtonFactory.CreateDarkGray(pillBackground.transform, "+");
            PlusButton.name = "PlusButton";
            PlusButton.Size = new Vector2(34, 34);
            PlusButton.OnClick.AddListener((() => Controller.IncreaseRealityLevel()));
            
            MinusButton = ButtonFactory.CreateDarkGray(pillBackground.transform, "-");
            MinusButton.name = "MinusButton";
            MinusButton.Size = new Vector2(34, 34);
            MinusButton.OnClick.AddListener((() => Controller.DecreaseRealityLevel()));
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            realityLevelLabel.TrimSize();
            realityLevelValueLabel.TrimSize();
            
            pillBackground.Top = realityLevelLabel.Bottom + 8;
            pillBackground.Width = Width;

            realityLevelValueLabel.CenterY = pillBackground.Height / 2;
            // Centres on this view's Width, which the pill also takes, so the value sits in the
            // middle of the pill.
            realityLevelValueLabel.CenterX = Width / 2;
            
            MinusButton.Top = 7;
            // Buttons 34 high placed 7 from the top leave 7 below inside the 48-high pill.
            MinusButton.Left = 7;
            
            PlusButton.Top = 7;
            PlusButton.Right = pillBackground.Right - 7;
        }

        public void UpdateRealityLevel(string value)
        {
            realityLevelValueLabel.Text = value;
            // Marks the layout dirty so the label is trimmed to the new text, whose width changes
            // with the digit count, and then recentred.
            NeedsLayoutChildren = true;
        }
    }

    public class RealityLevelQuickSettingsViewController : ViewController
    {
        /// <summary>
        /// Set from outside; it is invoked in Start and after every successful step, but not when a
        /// step stops at either end of the list.
        /// </summary>
        public Action UpdateTimeTrialAvailabilityAction { get; set; }

        private IUserManager userManager;
        private RealityLevelQuickSettingsView view;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<RealityLevelQuickSettingsView>();
            userManager = Caliburn.Micro.IoC.Get<IUserManager>();
        }

        protected override void Start()
        {
            base.Start();
            // Replaces the placeholder 0 with the saved level and reports it once through the
            // callback.
            UpdateRealityLevelIndicator();
            UpdateTimeTrialAvailabilityAction();
        }

        public void DecreaseRealityLevel()
        {
            var currentIndex = Array.IndexOf(UserSettingsData.RealityLevels, userManager.GetSettings().RealityLevel);
            // A level at the first entry of RealityLevels cannot go lower, so nothing is saved and
            // the callback does not run.
            if (currentIndex == 0)
                return;
            
            var realityLevel = UserSettingsData.RealityLevels[currentIndex - 1];
            userManager.Save(s =>
            {
                s.RealityLevel = realityLevel;
            });
            UpdateRealityLevelIndicator();
            UpdateTimeTrialAvailabilityAction();
        }

        public void IncreaseRealityLevel()
        {
            var currentIndex = Array.IndexOf(UserSettingsData.RealityLevels, userManager.GetSettings().RealityLevel);
            // Stops at the last entry. A stored level missing from the list gives index -1, so
            // this step moves to the first entry.
            if (currentIndex >= UserSettingsData.RealityLevels.Length - 1)
                return;
            
            var realityLevel = UserSettingsData.RealityLevels[currentIndex + 1];
            userManager.Save(s =>
            {
                s.RealityLevel = realityLevel;
            });
            UpdateRealityLevelIndicator();
            UpdateTimeTrialAvailabilityAction();
        }

        private void UpdateRealityLevelIndicator()
        {
            // Scales by 100 and appends a spaced percent sign, so a level of 1 reads "100 %".
            view.UpdateRealityLevel(userManager.GetSettings().RealityLevel * 100 + " %");
        }
    }
}
