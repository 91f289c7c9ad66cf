/*
 * A button with a radial countdown beside its label that calls TimedAction once the countdown has
 * run for CountdownDuration seconds. Update measures the time since the last frame with Clock and
 * adds it either to the running time or, while paused, to the paused time; the countdown shown and
 * checked is running time minus paused time. After firing, CountdownDuration is set to -1, so
 * later frames return early and the action runs once per positive duration.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using System;
using PeldaRia.Utils.Clocks;

namespace Sydenor.UI.Training.Dialog
{
    public class TimeoutButton : UIButton
    {
        private const string CountdownBackground = "Images/Backgrounds/countdown_background_white";
        
        #pragma warning disable
        public Action TimedAction;
        #pragma warning restore

        /// <summary>
        /// Running time and paused time only ever grow; their difference is how far the countdown
        /// has progressed.
        /// </summary>
        private double elapsedCountdownTime;
        private double elapsedPauseTime;
        private TimeSpan lastUpdate;
        private float countdownRatio;
        private bool paused;

        public int CountdownDuration { get; set; }
        private UILabel countdownLabel;
        private UIImage countdownBackground;

        protected override void Initialize()
        {
            base.Initialize();
            // A corner radius of half the height gives rounded ends.
            SetCornerRadius(Height / 2f);

            countdownBackground = UIRect.Create<UIImage>(transform, "countdownBackground");
            countdownBackground.Sprite = Resources.Load<Sprite>(CountdownBackground);
            // Shown at half the sprite's native size.
            countdownBackground.Size = countdownBackground.NativeSize / 2;
            countdownBackground.ImageType = UnityEngine.UI.Image.Type.Filled;
            // The image fills radially from the top, counter-clockwise, by FillAmount between 0
            // and 1.
            countdownBackground.FillMethod = UnityEngine.UI.Image.FillMethod.Radial360;
            countdownBackground.ImageComponent.fillOrigin = (int)UnityEngine.UI.Image.Origin360.Top;
            countdownBackground.ImageComponent.fillClockwise = false;

            countdownLabel = LabelFactory.Create(countdownBackground.transform, 16, Fonts.DriveMonoExtraBold);
            countdownLabel.Size = new Vector2(countdownBackground.Width, countdownBackground.Height - 4);
            countdownLabel.name = nameof(countdownLabel);

            SetPreferredWidth();
        }

        public void Pause()
        {
            if (paused)
                return;

            paused = true;
        }

        public void Unpause()
        {
            if (!paused)
                return;

            paused = false;
        }

        protected override void Start()
        {
            base.Start();

            // Setting the timestamp at Start makes the first frame's delta count from here.
            lastUpdate = Clock.Now;
        }

        protected override void Update()
        {
            base.Update();
            // A duration of zero or less turns the countdown off, which is also how it stays off
            // after firing.
            if (CountdownDuration <= 0)
                return;

            var dt = Clock.SecondsSince(lastUpdate);
            lastUpdate = Clock.Now;

            if (paused)
            {
                // Paused time can grow until it equals the running time, so a pause winds the
                // countdown back: after 4 running seconds, a 2-second pause leaves 2 seconds
                // counted and a pause of 4 seconds or more starts it over.
                if (elapsedPauseTime < elapsedCountdownTime)
                    elapsedPauseTime += dt;
            }
            else
            {
                elapsedCountdownTime += dt;
                if (elapsedCountdownTime - elapsedPauseTime > CountdownDuration)
                {
                    TimedAction?.Invoke();
                    CountdownDuration = -1;
                }
            }

            // The fill is the counted share of the duration: 4 seconds counted of 10 gives 0.4.
            countdownRatio = (float)(elapsedCountdownTime - elapsedPauseTime) / CountdownDuration;
            countdownBackground.FillAmount = countdownRatio;
            // Remaining seconds rounded up and capped at the duration: 10 - 3.2 gives 7, and a
            // count a little below zero still shows 10.
            countdownLabel.Text = Mathf.Min(Mathf.CeilToInt((float)(CountdownDuration - elapsedCountdownTime + elapsedPauseTime)), CountdownDuration).ToString();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            countdownLabel.Top = 4;
            // The countdown circle is centered in the square at the button's left end.
            countdownBackground.Center = new Vector2(Height / 2, Height / 2);
            Label.Left = countdownBackground.Width + 10;
        }

        public override void SetPreferredWidth()
        {
            // Width is the circle, the label and 40 pixels of padding; relayout places the label
            // after the circle.
            Width = countdownBackground.Width + Label.Width + 40;
            NeedsLayoutChildren = true;
        }
    }
}
