/*
 * Menu tile with an on/off state; setting IsOn repaints the button background blue when on and
 * white when off.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu
{
    public class MenuToggleButtonView : MenuButtonView
    {
        private bool isOn;

        public bool IsOn
        {
            get => isOn;
            set
            {
                isOn = value;
                Button.BackgroundColor = isOn ? Colors.Blue : Colors.White;
            }
        }
    }
}
