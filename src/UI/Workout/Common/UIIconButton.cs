/*
 * Icon button that shows a translucent white background while the pointer is over it and clears it
 * when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Workout.Common
{
    public class UIIconButton : PeldaRia.UI.UIButton
    {
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            BackgroundColor = Colors.Workouts.White24;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            BackgroundColor = Colors.Clear;
        }
    }
}
