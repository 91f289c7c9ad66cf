using System;
using PeldaRia.UI.Controller;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Training.AltitudeChart
{
    /// <summary>
    /// Moves the main rider with the keyboard while the pin's button is selected: each press of the
    /// left or right arrow asks through PerformDistanceChangeAction for a move by a share of the
    /// route length (one hundredth back or forward).
    /// </summary>
    public class MainRiderPinController : ViewController
    {
        private const float DistanceStep = 0.01f;

        private MainRiderPinTrainingView view;

        public Action<float> PerformDistanceChangeAction { get; set; }

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<MainRiderPinTrainingView>();
        }

        private void Update()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null || view.Button == null || eventSystem.currentSelectedGameObject != view.Button.gameObject)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                PerformDistanceChangeAction?.Invoke(-DistanceStep);
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                PerformDistanceChangeAction?.Invoke(DistanceStep);
            }
        }
    }
}
