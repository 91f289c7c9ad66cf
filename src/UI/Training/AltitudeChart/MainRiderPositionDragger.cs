using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Training.AltitudeChart
{
    /// <summary>
    /// Drags the main rider's pin along the altitude chart: from the press on the pin until the
    /// release, the pointer's horizontal move is taken as a move of the pin, and the route
    /// distance under the pin is reported through the chart controller's
    /// MainRiderPositionChangedAction. While dragging, the chart keeps its pins still.
    /// </summary>
    public class MainRiderPositionDragger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private float startPointerX;
        private float startPinX;

        public TrainingAltitudeChartView AltitudeChart { get; set; }

        public void OnPointerDown(PointerEventData eventData)
        {
            startPointerX = Input.mousePosition.x;
            startPinX = GetComponent<UIRect>().CenterX;
            AltitudeChart.MainRiderDragging = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            AltitudeChart.MainRiderDragging = false;
        }

        private void Update()
        {
            if (AltitudeChart == null || !AltitudeChart.MainRiderDragging)
            {
                return;
            }

            var controller = AltitudeChart.Controller as TrainingAltitudeChartController;
            float x = startPinX + Input.mousePosition.x - startPointerX;
            controller?.MainRiderPositionChangedAction?.Invoke(AltitudeChart.PositionToDistance(x));
        }
    }
}
