/*
 * A rounded panel showing a title, the drafting value text and a bar carrying a best-distance mark
 * and a distance pointer. The mark and pointer are children of the bar, so their positions are
 * measured along it. SetDraftingPositions and SetDraftingValue only store data and flag a layout;
 * LayoutChildren turns the distances into bar positions through GetBarPosition. Until a distance
 * arrives, the pointer stays hidden because distance starts as NaN. Show and Hide both go through
 * SetVisible, which does nothing if the view is already in the asked state.
 */
using System;
using Sydenor.Backend.Training.Drafting;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Drafting
{
    /// <summary>
    /// Shows the drafting the main rider gets: a bar from the largest drafting distance (left) to
    /// the smallest (right) with a mark at the best distance and a pointer at the current distance,
    /// and the power saved (watts or percent). Show/Hide change IsVisible and call
    /// VisibilityChangedAction, so the screen can lay the widgets below it out again.
    /// </summary>
    public class DraftingIndicatorView : UIView
    {
        private const float AnimationDuration = 0.3f;
        private const float BarWidth = 160f;
        private const float Inset = 8f;

        private UILabel titleLabel;
        private UILabel valueLabel;
        private UIView bar;
        private UIView bestDistanceMark;
        private UIView pointer;

        /// <summary>
        /// The bar range uses the controller's defaults until SetDraftingPositions replaces them.
        /// </summary>
        private float minDistance = DraftingController.MinDraftingDistance;
        private float maxDistance = DraftingController.MaxDraftingDistance;
        private float bestDistance = DraftingController.BestDraftingDistance;
        /// <summary>
        /// NaN means no distance has arrived yet, which keeps the pointer hidden.
        /// </summary>
        private float distance = float.NaN;

        public Action VisibilityChangedAction { get; set; }

        public bool IsVisible { get; private set; } = true;

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black80;
            SetCornerRadius(8);
            // The panel does not catch pointer input, so clicks reach whatever lies behind it.
            RaycastTarget = false;
            // Width fits the bar plus an inset on each side: 160 + 16 = 176.
            Size = new Vector2(BarWidth + 2 * Inset, 64);

            titleLabel = LabelFactory.Create(transform, I18n.Training.Get("draftingIndicatorLabel"), 14, FontTypeFace.Proportional);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;

            valueLabel = LabelFactory.Create(transform, string.Empty, 14, FontTypeFace.Monospaced);
            valueLabel.name = nameof(valueLabel);
            valueLabel.Color = Colors.White;
            valueLabel.Alignment = TextAnchor.MiddleRight;

            bar = UIRect.Create<UIView>(transform, nameof(bar));
            bar.BackgroundColor = Colors.White25;
            bar.Size = new Vector2(BarWidth, 6);
            bar.SetCornerRadius(3);

            bestDistanceMark = UIRect.Create<UIView>(bar.transform, nameof(bestDistanceMark));
            bestDistanceMark.BackgroundColor = Colors.Green;
            bestDistanceMark.Size = new Vector2(2, 10);

            pointer = UIRect.Create<UIView>(bar.transform, nameof(pointer));
            pointer.BackgroundColor = Colors.White;
            pointer.Size = new Vector2(10, 10);
            pointer.SetCornerRadius(5);
        }

        public void Show(bool animated)
        {
            SetVisible(true, animated);
        }

        public void Hide(bool animated)
        {
            SetVisible(false, animated);
        }

        /// <summary>
        /// Distances in metres behind the rider ahead: the bar's ends and the best one.
        /// </summary>
        public void SetDraftingPositions(float minDistance, float maxDistance, float bestDistance)
        {
            this.minDistance = minDistance;
            this.maxDistance = maxDistance;
            this.bestDistance = bestDistance;
            NeedsLayoutChildren = true;
        }

        public void SetDraftingValue(DraftingController draftingController, DraftingDisplayUnit displayUnit)
        {
            // The distance is stored even when drafting is off, so the pointer still moves while
            // the value reads "-".
            distance = draftingController.Distance;
            if (!draftingController.IsDraftingActive)
            {
                valueLabel.Text = "-";
            }
            else if (displayUnit == DraftingDisplayUnit.Percent)
            {
                // Rounded to whole numbers; for example, 12.6 shows as "13 %".
                valueLabel.Text = $"{draftingController.PowerPercentSaving:0} %";
            }
            else
            {
                valueLabel.Text = $"{draftingController.PowerSaving:0} W";
            }
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Size = new Vector2(BarWidth / 2f, 24);
            titleLabel.Left = Inset;
            titleLabel.Top = Inset;
            valueLabel.Size = new Vector2(BarWidth / 2f, 24);
            valueLabel.Right = Width - Inset;
            valueLabel.Top = Inset;
            bar.Left = Inset;
            bar.Top = titleLabel.Bottom + Inset;

            bestDistanceMark.CenterX = GetBarPosition(bestDistance);
            bestDistanceMark.CenterY = bar.Height / 2f;
            pointer.Hidden = float.IsNaN(distance);
            pointer.CenterX = float.IsNaN(distance) ? 0 : GetBarPosition(distance);
            pointer.CenterY = bar.Height / 2f;
        }

        /// <summary>
        /// The largest distance is at the bar's left end, the smallest at its right end.
        /// </summary>
        private float GetBarPosition(float value)
        {
            // Maps maxDistance to 0 and minDistance to 1, clamping values outside the range to the
            // ends; an empty or inverted range puts everything at the left end. Example: min 1,
            // max 5 and value 2 give (5 - 2) / 4 = 0.75, which is 120 of 160 pixels.
            float rate = maxDistance > minDistance ? (maxDistance - value) / (maxDistance - minDistance) : 0f;
            return Mathf.Clamp01(rate) * BarWidth;
        }

        private void SetVisible(bool visible, bool animated)
        {
            // Returning early on a matching state keeps VisibilityChangedAction from firing when
            // nothing changed.
            if (IsVisible == visible)
            {
                return;
            }
            IsVisible = visible;
            if (animated)
            {
                // Unhides first so a fade-in can be seen. The fade's callback hides the view only
                // if it is still meant to be invisible, so a Show during a fade-out is not undone.
                Hidden = false;
                SetAlphaAnimated(visible ? 1f : 0f, AnimationDuration, () => Hidden = !IsVisible);
            }
            else
            {
                Alpha = visible ? 1f : 0f;
                Hidden = !visible;
            }
            // Fires as the fade starts, not when it ends, so listeners can lay out again at once.
            VisibilityChangedAction?.Invoke();
        }
    }
}
