/*
 * Builds the personal data section of the profile: a heading, a separator and six SettingsItem
 * rows, and turns user values into the text each row shows. Awake attaches a
 * SettingsViewController, which fills the rows through the Set methods here and sets up editing.
 * Layout stacks the rows under the separator in the order of settingsItems. It then gives every
 * row the same title column width, the widest any row asks for, so all values start at the same x.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Sydenor.Backend.LorvaVo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.UserProfile.Settings
{
    public class SettingsView : UIView
    {
        #region CONSTANTS

        /// <summary>
        /// Width set in Initialize; it matches the row reference width.
        /// </summary>
        private const float ReferenceWidth = 976;
        
        /// <summary>
        /// Vertical offset of the separator and the first row, which leaves room for the heading
        /// above.
        /// </summary>
        private const float SettingsItemsTop = 104;

        #endregion

        #region PUBLIC

        public SettingsItem UsernameItem { get; private set; }
        public SettingsItem DateOfBirthItem { get; private set; }
        public SettingsItem GenderItem { get; private set; }
        public SettingsItem WeightItem { get; private set; }
        public SettingsItem HeightItem { get; private set; }
        public SettingsItem FtpItem { get; private set; }

        #endregion

        #region PRIVATE

        private UILabel titleLabel;
        private UIView separatorView;
        
        /// <summary>
        /// The order here is the on-screen order from top to bottom and drives both layout and
        /// height. ProfileScreenDesktop links its navigation chain in the same order.
        /// </summary>
        List<SettingsItem> settingsItems;
        
        #endregion
        
        #region INITIALIZATION
        
        /// <summary>
        /// Every SettingsView gets its controller here, and the controller finds this view with
        /// GetComponent.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            AddComponent<SettingsViewController>();
        }
        
        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = Factories.LabelFactory.Create(transform);
            titleLabel.name = "titleLabel";
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Font = Fonts.Workouts.BarlowCondensed500;
            titleLabel.FontSize = 56.0f;
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Text = I18n.Other.Get("personalData").ToUpper();

            separatorView = Create<UIView>(transform);
            separatorView.name = "separatorView";
            separatorView.Height = 1f;
            separatorView.BackgroundColor = Colors.Workouts.Surface;
            
            UsernameItem = CreateSettingsItem(I18n.Other.Get("profileUsername"));
            UsernameItem.name = "UsernameItem";
            
            DateOfBirthItem = CreateSettingsItem(I18n.Other.Get("profileDateOfBirth"));
            DateOfBirthItem.name = "DateOfBirthItem";
            
            GenderItem = CreateSettingsItem(I18n.Other.Get("profileGender"));
            GenderItem.name = "GenderItem";
            
            WeightItem = CreateSettingsItem(I18n.Other.Get("profileWeight"));
            WeightItem.name = "WeightItem";
            
            HeightItem = CreateSettingsItem(I18n.Other.Get("profileHeight"));
            HeightItem.name = "HeightItem";
            
            FtpItem = CreateSettingsItem(I18n.Other.Get("profileFtp"));
            FtpItem.name = "FtpItem";
            
            settingsItems = new List<SettingsItem>
            {
                FtpItem,
                WeightItem,
                GenderItem,
                DateOfBirthItem,
                HeightItem,
                UsernameItem
            };

            Width = ReferenceWidth;
            // Runs after the rows exist, because the height is the sum of their heights.
            SetPreferredHeight();
        }
        
        #endregion
        
        #region CONTENT

        public void SetUserName(string username)
        {
            UsernameItem.SetValue(username);
        }
        
        public void SetDateOfBirth(DateTime date)
        {
            // The default DateTime value stands for a missing birth date and shows the not-set
            // text instead of a formatted date.
            if (date != default(DateTime))
            {
                DateOfBirthItem.SetValue(Backend.Career.CareerHelper.FormatDate(date));
            }
            else
            {
                DateOfBirthItem.SetValue(I18n.Other.Get("profileDateOfBirthNotSet"));
            }
        }
        
        public void SetGender(Backend.User.UserGender gender)
        {
            // Any value other than male or female shows a dash.
            string genderText = "-";
            if (gender == Backend.User.UserGender.Male)
            {
                genderText = I18n.Other.Get("userProfileGenderMale");
            }
            else if (gender == Backend.User.UserGender.Female)
            {
                genderText = I18n.Other.Get("userProfileGenderFemale");
            }
            
            GenderItem.SetValue(genderText);
        }
        
        public void SetWeight(double kilograms, UnitSystem unitSystem)
        {
            string weight = Sydenor.Utils.Units.FormatWeight(kilograms, unitSystem);
            WeightItem.SetValue(weight);
        }
        
        public void SetHeight(double centimeters, UnitSystem unitSystem)
        {
            // Height arrives in centimetres and is converted to metres for formatting; for
            // example, 180 cm becomes 1.8.
            double meters = UnitConverter.ConvertLength(centimeters, Unit.Centimeter, Unit.Meter);
            string height = Sydenor.Utils.Units.FormatHeight(meters, unitSystem);
            HeightItem.SetValue(height);
        }
        
        public void SetFtp(int ftp)
        {
            FtpItem.SetValue(ftp.ToString());
        }

        #endregion
        
        #region LAYOUT
        
        public void SetPreferredHeight()
        {
            // Example: with six rows at their reference height of 88, the height is 104 + 6 × 88 =
            // 632.
            float h = SettingsItemsTop;

            foreach (var item in settingsItems)
            {
                h += item.Height;
            }
            
            Height = h;
        }

        /// <summary>
        /// The callers in Initialize pass only a title, so the icon stays null and SetIcon hides
        /// it.
        /// </summary>
        private SettingsItem CreateSettingsItem(string title, Sprite icon = null)
        {
            var item = Create<SettingsItem>(transform, "item");
            item.SetTitle(title);
            item.SetIcon(icon);
            
            return item;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // The heading keeps its trimmed height but takes the full view width.
            titleLabel.TrimSize();
            titleLabel.Width = Width;
            titleLabel.Position = new Vector2(0, 0);
            
            separatorView.Width = Width;
            separatorView.Left = 0;
            separatorView.Top = SettingsItemsTop;

            // Each row starts at the previous row's bottom, so the rows stack without gaps from
            // the separator line down.
            float y = separatorView.Top;
            foreach (var item in settingsItems)
            {
                item.Width = Width;
                item.Left = 0;
                item.Top = y;

                y = item.Bottom;
            }

            // Measured after positioning. Any row whose column width changes marks itself for
            // another layout pass.
            float titleColumnWidth = GetTitleColumnWidth();
            foreach (var item in settingsItems)
            {
                item.SetTitleColumnWidth(titleColumnWidth);
            }
        }

        /// <summary>
        /// Takes the largest preferred width of all rows, which can be below the default of 194
        /// when every title is short.
        /// </summary>
        private float GetTitleColumnWidth()
        {
            float titleColumnWidth = 0;
            
            foreach (var item in settingsItems)
            {
                titleColumnWidth = Mathf.Max(item.GetPreferredTitleColumnWidth(), titleColumnWidth);
            }

            return titleColumnWidth;
        }
        
        #endregion   
    }
}
