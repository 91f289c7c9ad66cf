/*
 * Builds the header of the achievements page: a back button, the localized title in upper case
 * level with it, and a localized description below. Both texts are set once in Initialize.
 * Initialize then runs LayoutChildren itself so that it can set its own Height to the
 * description's bottom edge.
 */
using System;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsListHeaderView : UIView
    {
        private const int SideInset = 160;
        private UILabel titleLabel;
        private UILabel descriptionLabel;
        public UIIconButton BackButton;
        
        public Action BackButtonAction { get; set; }
        
        protected override void Initialize()
        {
            base.Initialize();

            BackButton =
                ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>("Images/Workouts/Icons/icon-back"));
            BackButton.name = nameof(BackButton);

            // A click only invokes BackButtonAction; if no action is set, nothing happens.
            BackButton.OnClick.AddListener(() => { BackButtonAction?.Invoke(); });

            titleLabel = LabelFactory.Create(transform, I18n.Other.Get("profileAchievementsTitle").ToUpper(), 80,
                Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.TrimSize();
            
            descriptionLabel = LabelFactory.Create(transform, I18n.Other.Get("achievementsDescription"), 18, Fonts.Workouts.Roboto400);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Color = Colors.Workouts.Light;
            descriptionLabel.Alignment = TextAnchor.MiddleLeft;
            descriptionLabel.TrimSize();

            // Layout runs here so descriptionLabel.Bottom is known before Height is set from it.
            // The result depends on the Width the view has at this moment.
            LayoutChildren();
            
            Height = descriptionLabel.Bottom;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            BackButton.CenterX = 80;
            BackButton.CenterY = 120;
            
            titleLabel.Left = SideInset;
            titleLabel.CenterY = BackButton.CenterY;
            
            // The description takes half of the space between the 160 side insets. For example, a
            // Width of 1920 gives (1920 - 320) / 2 = 800.
            descriptionLabel.Width = (Width - SideInset * 2) / 2;
            descriptionLabel.Left = SideInset;
            descriptionLabel.Top = titleLabel.Bottom + 48;
        }
    }
}
