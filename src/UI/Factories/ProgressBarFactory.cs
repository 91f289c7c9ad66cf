using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Factories
{
    /// <summary>
    /// Makes progress bars: a green fill on a faint white track, both with rounded ends.
    /// </summary>
    public static class ProgressBarFactory
    {
        public static UIProgressBar Create(Transform parent)
        {
            UIProgressBar progressBar = UIRect.Create<UIProgressBar>(parent);
            progressBar.BackgroundColor = Colors.White20;
            progressBar.SetCornerRadius(float.MaxValue);
            progressBar.FillView.BackgroundColor = Colors.Green;
            progressBar.FillView.SetCornerRadius(float.MaxValue);
            return progressBar;
        }
    }
}
