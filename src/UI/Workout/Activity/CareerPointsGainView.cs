/*
 * Career tile that shows a points count, optionally tinted, and trims its content view to fit
 * after each update.
 */
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.SelectWorkout;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Activity
{
    public class CareerPointsGainView : WorkoutDetailInfoView<int, SydenorPointsView>
    {
        public override SydenorPointsView CreateContentView()
        {
            return UIRect.Create<SydenorPointsView>(transform);
        }

        public override void SetContent(int points)
        {
            content.SetPoints(points);
            content.TrimSize();
        }

        /// <summary>
        /// Used for the total tile; the one-argument form leaves the colour as it was.
        /// </summary>
        public void SetContent(int points, Color color)
        {
            content.SetPoints(points);
            content.SetColor(color);
            content.TrimSize();
        }
    }
}
