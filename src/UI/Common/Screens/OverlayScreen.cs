/*
 * Plain-styled screen whose backdrop is an Image tinted Black90 by default. SetBackground recolors
 * it and needs Initialize to have added the Image first.
 */
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Screens
{
    public class OverlayScreen : BaseScreen
    {
        protected override void Initialize()
        {
            base.Initialize();
            
            Style = PeldaRia.UI.ScreenStyle.Plain;
            
            AddComponent<Image>();
            SetBackground(Colors.Black90);
        }

        public void SetBackground(Color color)
        {
            GetComponent<Image>().color = color;
        }
    }
}
