using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    /// <summary>
    /// A centred message shown where a list has nothing to show. TrimSize sizes the view to the
    /// message, wrapped at MaxWidth.
    /// </summary>
    public class NoDataView : UIView
    {
        protected UILabel label;

        public float MaxWidth { get; set; } = 480f;

        protected override void Initialize()
        {
            base.Initialize();
            label = LabelFactory.Create(transform, 20, Fonts.Workouts.Roboto400);
            label.name = "label";
            label.Color = Colors.Workouts.White;
            label.Alignment = TextAnchor.MiddleCenter;
            label.EnableWordWrapping = true;
        }

        public void SetLabel(string text)
        {
            label.Text = text;
            NeedsLayoutChildren = true;
        }

        public virtual void TrimSize()
        {
            label.TrimSize(MaxWidth);
            Size = label.Size;
            LayoutChildren();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            label.Layout(0.5f, 0f, 0.5f, 0f);
        }
    }
}
