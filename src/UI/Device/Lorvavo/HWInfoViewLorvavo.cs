/*
 * Configures the hardware-info view for Lorvavo devices: two rows of four label/value cells
 * (firmware and serial, then software and hardware), white text, and the sensor location,
 * manufacture and model pairs hidden. Hiding runs after base.Initialize and again after
 * base.ShowEmpty, so those pairs stay hidden whichever of the two ran last.
 */
using PeldaRia.UI;
using System.Collections.Generic;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device.Lorvavo {
    
    public class HWInfoViewLorvavo : HWInfoView {
        
        /// <summary>
        /// Width shares per column: the first three take a quarter each and the fourth is given 0.
        /// </summary>
        private static readonly float[] columnPercentileWidths = { 0.25f, 0.25f, 0.25f, 0.0f };

        protected override float[] ColumnPercentileWidths => columnPercentileWidths;
        
        protected override void Initialize() {
            base.Initialize();

            foreach (UILabel hiddenLabel in HiddenLabels) {
                hiddenLabel.Hidden = true;
            }
        }

        protected override Color LabelColor => Colors.White;
        
        protected override Color ValueColor => Colors.White;

        #region Layout

        protected override UILabel[][] Layout => new[] {
            new[] {firmwareLabel, firmwareValueLabel, serialLabel, serialValueLabel},
            new[] {softwareLabel, softwareValueLabel, hardwareLabel, hardwareValueLabel},
        };

        public override void ShowEmpty(bool showEmpty = true) {
            base.ShowEmpty(showEmpty);

            foreach (UILabel hiddenLabel in HiddenLabels) {
                hiddenLabel.Hidden = true;
            }
        }

        private IEnumerable<UILabel> HiddenLabels => new [] {
            sensorLocationLabel,
            sensorLocationValueLabel,
            manufactureLabel,
            manufactureValueLabel,
            modelLabel,
            modelValueLabel,
        };

        #endregion
    }
}
