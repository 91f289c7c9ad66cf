using Sydenor.UI.AR;
using UnityEngine;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Adapts the AR scene's load to the frame rate: every measuring interval the number of rider
    /// models shown goes down while frames come slowly and up while they come fast, within the
    /// AR controller's own limits. Without an AR controller it does nothing.
    /// </summary>
    public class DynamicQualityAdaptation : MonoBehaviour
    {
        private const float MeasureInterval = 2f;
        private const float LowFrameRate = 25f;
        private const float HighFrameRate = 50f;
        private const int VisibleModelsStep = 5;

        private TrainingARController arController;
        private float measuredTime;
        private int measuredFrames;

        public void SetArController(TrainingARController arController)
        {
            this.arController = arController;
        }

        private void Update()
        {
            if (arController == null)
            {
                return;
            }

            measuredTime += Time.unscaledDeltaTime;
            measuredFrames++;
            if (measuredTime < MeasureInterval)
            {
                return;
            }

            var frameRate = measuredFrames / measuredTime;
            measuredTime = 0f;
            measuredFrames = 0;

            if (frameRate < LowFrameRate)
            {
                arController.VisibleModelsLimit -= VisibleModelsStep;
            }
            else if (frameRate > HighFrameRate)
            {
                arController.VisibleModelsLimit += VisibleModelsStep;
            }
        }
    }
}
