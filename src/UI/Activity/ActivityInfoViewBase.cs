/*
 * Builds a fixed-size activity summary card and fills it from either a cycling or a running
 * activity. Initialize creates every child widget once, 447 wide and as tall as the subclass's
 * ViewHeight. Each public Set overload writes text through a shared private Set, then fills its
 * sport-specific widgets and calls LayoutChildren. The cycling overload turns the TSS, IF and
 * power widgets on and the running overload turns them off, and LayoutChildren reads
 * powerLabel.Active to decide where the speed or pace column goes. Most values go through IsValid,
 * and a NaN one is shown as a dash.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.Utils;


namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Subclasses only supply ViewHeight. Initialize must have run before any Set call, because Set
    /// writes into the widgets Initialize creates.
    /// </summary>
    public abstract class ActivityInfoViewBase : UIView
    {
		#region Vars
		/// <summary>
		/// Card width; LayoutChildren places columns at fixed x offsets inside it, the rightmost
		/// caption starting at 405.
		/// </summary>
		int width = 447;
		/// <summary>
		/// Display size of the large activity icon, assigned before its sprite is loaded.
		/// </summary>
		int iconWidh = 98;
		int iconHeight = 63;
		string iconPath = "Images/Icons/bigicon-activity";
		/// <summary>
		/// The rider sprite is loaded into the metrics heading by the cycling Set and the runner
		/// sprite by the running Set.
		/// </summary>
		string iconRider = "Images/Icons/icon-racer";
		string iconRunner = "Images/Icons/icon-runner_ad";
		/// <summary>
		/// Icons for the bottom stat row, each drawn at half its native sprite size in Initialize.
		/// </summary>
		string iconDistance = "Images/Icons/icon-dist";
		string iconMaxAltitude = "Images/Icons/icon-slope-max";
		string iconClimb = "Images/Icons/icon-slope-gain";
		string iconWork = "Images/Icons/icon-work";

		UIImage activityImage = null;
		UILabel dateLabel = null;
		UILabel timeLabel = null;
		
		/// <summary>
		/// Each of the three circle groups is a 44x44 black disc with corner radius 22, half its
		/// side. It has a white value label parented inside it and sized to it, plus a caption
		/// beside it on the card.
		/// </summary>
		UIView difficultyBackground = null;
		UILabel difficultyLabel = null;
		UILabel difficultyValueLabel = null;

		UIView tssBackground = null;
		UILabel tssLabel = null;
		UILabel tssValueLabel = null;

		UIView ifBackground = null;
		UILabel ifLabel = null;
		UILabel ifValueLabel = null;

		/// <summary>
		/// Heading above the metric columns; its icon comes from whichever public Set ran last.
		/// </summary>
		UIImageLabel metricsLabel = null;
		UILabel heartRateLabel = null;
		UILabel heartRateUnitsLabel = null;

		/// <summary>
		/// Shared by both sports: cadence for cycling, steps per minute for running.
		/// </summary>
		UILabel cadenceUnitsLabel = null;
		UILabel cadenceLabel = null;

		UILabel powerLabel = null;		
		UILabel powerUnitsLabel = null;

		/// <summary>
		/// Holds average speed for cycling and pace for running, with different widths per sport.
		/// </summary>
		UILabel speedLabel = null;
		UILabel speedUnitsLabel = null;

		DurationView totalDuration = null;	
		DurationView movingDuration = null;	

		UIImageLabel distanceLabel = null;
		UIImageLabel climbLabel = null;
		UIImageLabel maxAltitudeLabel = null;
		UIImageLabel workLabel = null;
		#endregion

        /// <summary>
        /// Card height, read by Initialize when it sizes the view; the desktop card returns 391 and
        /// the mobile card 476.
        /// </summary>
        protected abstract int ViewHeight
        {
            get;
        }

        protected override void Initialize()
        {
            base.Initialize();

			// Every child below is parented to this view's transform, so Set and LayoutChildren
			// depend on this method having run.
			Size = new Vector2(width, ViewHeight);
			SetCornerRadius(16);

			BackgroundColor = Colors.Yellow;

			activityImage = UIRect.Create<UIImage>(transform, null);
			activityImage.name = "activityImage";
			activityImage.Size = new Vector2(iconWidh, iconHeight);
			activityImage.Sprite = Resources.Load<Sprite>(iconPath);
			activityImage.Color = Colors.Black50;

			dateLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
			dateLabel.name = "dateLabel";
			dateLabel.Color = Colors.Black;
			dateLabel.Alignment = TextAnchor.MiddleLeft;
			dateLabel.Size = new Vector2(258, 32);

			timeLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			timeLabel.name = "timeLabel";
			timeLabel.Color = Colors.Black;
			timeLabel.Alignment = TextAnchor.MiddleLeft;
			timeLabel.Size = new Vector2(70, 22);

			difficultyBackground = UIRect.Create<UIView>(transform, null);
			difficultyBackground.name = "difficultyBackground";
			difficultyBackground.Size = new Vector2(44, 44);
			difficultyBackground.SetCornerRadius(22);
			difficultyBackground.BackgroundColor = Colors.Black;
			// Parented to the disc and given the disc's size, so the value text covers the whole
			// disc.
			difficultyValueLabel = LabelFactory.Create(difficultyBackground.transform, 21, Fonts.WorkSansBlack);
			difficultyValueLabel.name = "difficultyValueLabel";
			difficultyValueLabel.Color = Colors.White;
			difficultyValueLabel.Size = difficultyBackground.Size;
			difficultyLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
			difficultyLabel.name = "difficultyLabel";
			difficultyLabel.Color = Colors.Black;
			difficultyLabel.Alignment = TextAnchor.MiddleLeft;
			// Captions are looked up once from the localization table here; Set only changes the
			// value labels.
			difficultyLabel.Text = I18n.Other.Get("activityDetailDifficultyLabel");
			difficultyLabel.Size = new Vector2(100, 25);

			tssBackground = UIRect.Create<UIView>(transform, null);
			tssBackground.name = "tssBackground";
			tssBackground.Size = new Vector2(44, 44);
			tssBackground.SetCornerRadius(22);
			tssBackground.BackgroundColor = Colors.Black;
			tssValueLabel = LabelFactory.Create(tssBackground.transform, 16, Fonts.WorkSansBlack);
			tssValueLabel.name = "tssValueLabel";
			tssValueLabel.Color = Colors.White;
			tssValueLabel.Size = tssBackground.Size;

			tssLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
			tssLabel.name = "tssLabel";
			tssLabel.Color = Colors.Black;
			tssLabel.Alignment = TextAnchor.MiddleLeft;
			tssLabel.Text = I18n.Other.Get("activityDetailTSSLabel");
			tssLabel.Size = new Vector2(40, 25);

			ifBackground = UIRect.Create<UIView>(transform, null);
			ifBackground.name = "tssBackground";
			ifBackground.Size = new Vector2(44, 44);
			ifBackground.SetCornerRadius(22);
			ifBackground.BackgroundColor = Colors.Black;
			ifValueLabel = LabelFactory.Create(ifBackground.transform, 16, Fonts.WorkSansBlack);
			ifValueLabel.name = "ifValueLabel";
			ifValueLabel.Color = Colors.White;
			ifValueLabel.Size = ifBackground.Size;
			ifLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
			ifLabel.name = "ifLabel";
			ifLabel.Color = Colors.Black;
			ifLabel.Alignment = TextAnchor.MiddleLeft;
			ifLabel.Text = I18n.Other.Get("activityDetailIFLabel");
			ifLabel.Size = new Vector2(20, 25);

			// The heading's sprite is left unset here; each public Set loads the rider or runner
			// icon into it.
			metricsLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			metricsLabel.name = "metricsLabel";
			metricsLabel.Image.Size = new Vector2(15, 15);
			metricsLabel.Image.Color = Colors.Black;
			metricsLabel.Label.Color = Colors.Black;
			metricsLabel.Label.Text = I18n.Other.Get("activityDetailYourMetricsLabel");
			metricsLabel.Label.TrimSize();
			metricsLabel.TrimSize();

			// The four metric columns share one pattern, a 36-point value label over a 16-point
			// units label; only their widths differ.
			heartRateLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);			
			heartRateLabel.name = "heartRateLabel";
			heartRateLabel.Color = Colors.Black;
			heartRateLabel.Alignment = TextAnchor.MiddleLeft;
			heartRateLabel.Size = new Vector2(80, 43);

			heartRateUnitsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			heartRateUnitsLabel.name = "heartRateUnitsLabel";
			heartRateUnitsLabel.Color = Colors.Black;
			heartRateUnitsLabel.Alignment = TextAnchor.MiddleLeft;
			heartRateUnitsLabel.Size = new Vector2(40, 22);

			cadenceLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
			cadenceLabel.name = "cadenceLabel";
			cadenceLabel.Color = Colors.Black;
			cadenceLabel.Alignment = TextAnchor.MiddleLeft;
			cadenceLabel.Size = new Vector2(80, 43);

			cadenceUnitsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			cadenceUnitsLabel.name = "cadenceUnitsLabel";
			cadenceUnitsLabel.Color = Colors.Black;
			cadenceUnitsLabel.Alignment = TextAnchor.MiddleLeft;
			cadenceUnitsLabel.Size = new Vector2(40, 22);

			powerLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
			powerLabel.name = "powerLabel";
			powerLabel.Color = Colors.Black;
			powerLabel.Alignment = TextAnchor.MiddleLeft;
			powerLabel.Size = new Vector2(80, 43);

			powerUnitsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			powerUnitsLabel.name = "powerUnitsLabel";
			powerUnitsLabel.Color = Colors.Black;
			powerUnitsLabel.Alignment = TextAnchor.MiddleLeft;
			powerUnitsLabel.Size = new Vector2(18, 22);

			speedLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
			speedLabel.name = "speedLabel";
			speedLabel.Color = Colors.Black;
			speedLabel.Alignment = TextAnchor.MiddleLeft;
			speedLabel.Size = new Vector2(90, 43);

			speedUnitsLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			speedUnitsLabel.name = "speedUnitsLabel";
			speedUnitsLabel.Color = Colors.Black;
			speedUnitsLabel.Alignment = TextAnchor.MiddleLeft;
			speedUnitsLabel.Size = new Vector2(50, 22);

			totalDuration = UIRect.Create<DurationView>(transform, null);
			totalDuration.name = "totalDuration";
			totalDuration.Title = I18n.Other.Get("activityDetailTotalLabel");

			movingDuration = UIRect.Create<DurationView>(transform, null);
			movingDuration.name = "movingDuration";
			movingDuration.Title = I18n.Other.Get("activityDetailMovingLabel");

			// Bottom row of icon-plus-text stats: each is 90 wide, and its text label takes 70 of
			// that next to the halved icon.
			distanceLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			distanceLabel.name = "distanceLabel";
			distanceLabel.Size = new Vector2(90, 22);
			distanceLabel.Image.Sprite = Resources.Load<Sprite>(iconDistance);
			distanceLabel.Image.Size = distanceLabel.Image.NativeSize / 2;
			distanceLabel.Image.Color = Colors.Black;
			distanceLabel.Label.Color = Colors.Black;
			distanceLabel.Label.Size = new Vector2 (70, 22);
			distanceLabel.Label.Alignment = TextAnchor.MiddleLeft;

			maxAltitudeLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			maxAltitudeLabel.name = "maxAltitudeLabel";
			maxAltitudeLabel.Size = new Vector2(90, 22);
			maxAltitudeLabel.Image.Sprite = Resources.Load<Sprite>(iconMaxAltitude);
			maxAltitudeLabel.Image.Size = maxAltitudeLabel.Image.NativeSize / 2;
			maxAltitudeLabel.Image.Color = Colors.Black;
			maxAltitudeLabel.Label.Color = Colors.Black;
			maxAltitudeLabel.Label.Size = new Vector2 (70, 22);
			maxAltitudeLabel.Label.Alignment = TextAnchor.MiddleLeft;

			climbLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			climbLabel.name = "climbLabel";
			climbLabel.Size = new Vector2(90, 22);
			climbLabel.Image.Sprite = Resources.Load<Sprite>(iconClimb);
			climbLabel.Image.Size = climbLabel.Image.NativeSize / 2;
			climbLabel.Image.Color = Colors.Black;
			climbLabel.Label.Color = Colors.Black;
			climbLabel.Label.Size = new Vector2 (70, 22);
			climbLabel.Label.Alignment = TextAnchor.MiddleLeft;

			workLabel = ImageLabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			workLabel.name = "workLabel";
			workLabel.Size = new Vector2(90, 22);
			workLabel.Image.Sprite = Resources.Load<Sprite>(iconWork);
			workLabel.Image.Size = workLabel.Image.NativeSize / 2;
			workLabel.Image.Color = Colors.Black;
			workLabel.Label.Color = Colors.Black;
			workLabel.Label.Size = new Vector2 (70, 22);
			workLabel.Label.Alignment = TextAnchor.MiddleLeft;            
        }

        /// <summary>
        /// Fills the widgets both sports share. Each public overload calls this first, then fills
        /// its own widgets and lays out; this method does not call LayoutChildren itself.
        /// </summary>
        void Set(DateTime date, double difficulty, double avgHeartRate, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            // ToShortDateString and ToShortTimeString use the current culture, so the same
            // activity can read differently depending on the device locale.
            dateLabel.Text = date.ToShortDateString();
            timeLabel.Text = date.ToShortTimeString();

			difficultyValueLabel.Text = difficulty.ToString();

			// Index 0 is the value and index 1 the units. The units are written even for a NaN
			// heart rate, so a missing value reads as a dash above its units.
			string[] part = Units.FormatHeartRateParts(avgHeartRate);
			heartRateLabel.Text = IsValid(avgHeartRate) ? part[0] : "-";
			heartRateUnitsLabel.Text = part[1].ToUpper();

			totalDuration.Set(totalTime);          
			movingDuration.Set(movingTime);            

			distanceLabel.Text = Units.FormatDistance(distance, unitSystem);
			// Max altitude and climb both go through FormatClimb, so they use the same height unit
			// for the chosen unit system.
			maxAltitudeLabel.Text = IsValid(maxAltitude) ? Units.FormatClimb(maxAltitude, unitSystem) : "-";
			climbLabel.Text = Units.FormatClimb(climb, unitSystem);

			// FormatEnergy is not given the unit system, so work is formatted the same way under
			// every UnitSystem.
			workLabel.Text = IsValid(work) ? Units.FormatEnergy(work) : "-";
        }
        /// <summary>
        /// Cycling overload: shows TSS, IF, cadence, speed and power. It sets Active back to
        /// true, so a view that has already been filled by the running overload shows those
        /// elements again.
        /// </summary>
        public void Set(DateTime date, double difficulty, double tss, double intensity, double avgHeartRate, double avgCadence, double avgPower, double avgSpeed, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            // Setting the heading icon here replaces any runner icon left by an earlier running
            // Set on the same view.
            metricsLabel.Image.Sprite = Resources.Load<Sprite>(iconRider);

            Set(date, difficulty, avgHeartRate, unitSystem, totalTime, movingTime, distance, maxAltitude, climb, work);

            // TSS keeps one decimal and IF two; for example, 85.27 shows as "85.3" and 0.876 as
            // "0.88".
            tssValueLabel.Text = IsValid(tss) ? tss.ToString("0.0") : "-";
            ifValueLabel.Text = IsValid(intensity) ? intensity.ToString("0.00") : "-";
			// Because powerLabel.Active is true here, LayoutChildren puts the speed column at x
			// 301, to the right of power.
			tssValueLabel.Active = true;
			tssLabel.Active = true;
			tssBackground.Active = true;
			ifValueLabel.Active = true;
			ifLabel.Active = true;
			ifBackground.Active = true;
			powerLabel.Active = true;
			powerUnitsLabel.Active = true;

			// Cadence reuses the column that the running overload fills with steps per minute.
			string[] cadenceFormat = Units.FormatCadenceParts(avgCadence);
			cadenceLabel.Text = IsValid(avgCadence) ? cadenceFormat[0] : "-";
			cadenceUnitsLabel.Text = cadenceFormat[1].ToUpper();

			string[] speedFormat = Units.FormatSpeedParts(avgSpeed, unitSystem);
			speedLabel.Text = IsValid(avgSpeed) ? speedFormat[0] : "-";
			speedUnitsLabel.Text = speedFormat[1].ToUpper();
			// The running overload widens both speed labels to 114, so these lines restore 90 and
			// 50 when a view is reused.
			speedLabel.Width = 90;
			speedUnitsLabel.Width = 50;

            string[] powerFormat = Units.FormatPowerParts(avgPower);
            powerLabel.Text = IsValid(avgPower) ? powerFormat[0] : "-";
            powerUnitsLabel.Text = powerFormat[1].ToUpper();
		
			// Layout runs last because the speed column's position depends on the Active flags set
			// above.
			LayoutChildren();   		
        }
        /// <summary>
        /// Running overload: hides TSS, IF and power, and reuses the cadence column for steps per
        /// minute and the speed column for pace. With power hidden, LayoutChildren moves pace to x
        /// 197, the column power uses for cycling.
        /// </summary>
        public void Set(DateTime date, double difficulty, double avgHeartRate, double stepsPerMinute, double pace, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            metricsLabel.Image.Sprite = Resources.Load<Sprite>(iconRunner);

            Set(date, difficulty, avgHeartRate, unitSystem, totalTime, movingTime, distance, maxAltitude, climb, work);

			// These widgets stay inactive until a later cycling Set turns them back on.
			tssValueLabel.Active = false;
			tssLabel.Active = false;
			tssBackground.Active = false;

			ifValueLabel.Active = false;
			ifLabel.Active = false;
			ifBackground.Active = false;

            powerLabel.Active = false;
            powerUnitsLabel.Active = false;

			string[] cadenceFormat = Units.FormatStepsPerMinuteParts(stepsPerMinute);
			cadenceLabel.Text = IsValid(stepsPerMinute) ? cadenceFormat[0] : "-";
			cadenceUnitsLabel.Text = cadenceFormat[1].ToUpper();

			// A NaN pace is replaced by 0 only so the units text can still be obtained; the value
			// cell below still shows a dash.
			string[] speedCadence = Units.FormatPaceParts(IsValid(pace) ? pace : 0, unitSystem);

			speedLabel.Text = IsValid(pace) ? speedCadence[0] : "-";
			// Both pace labels are 114 wide, so from x 197 they reach 311. The cycling overload
			// resets them to 90 and 50.
			speedLabel.Width = 114;
			// Unlike the other unit labels, pace units are not upper-cased.
			speedUnitsLabel.Text = speedCadence[1];
			speedUnitsLabel.Width = 114;

			LayoutChildren();
        }
    
		/// <summary>
		/// Places every child at fixed numeric positions. Each public Set reruns it, and subclass
		/// overrides call it before placing their own widgets.
		/// </summary>
		protected override void LayoutChildren()
        {
            base.LayoutChildren();

			activityImage.Layout(0, 0, 0, 0, 30, 30, 0, 0);

			dateLabel.Layout(0, 0, 0, 0, 167, 42, 0, 0);
			timeLabel.Layout(0, 0, 0, 0, 169, 78, 0, 0);

			difficultyBackground.Layout(0, 0, 0, 0, 25, 123, 0, 0);
			difficultyValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
			// This sets only the caption's x; the next line takes its y from the disc, so the disc
			// has to be laid out first.
			difficultyLabel.Layout(0, 0, 0, 0, 84, 0, 0, 0);
			difficultyLabel.CenterY = difficultyBackground.CenterY;

			tssBackground.Layout(0, 0, 0, 0, 202, 123, 0, 0);
			tssValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
			tssLabel.Layout(0, 0, 0, 0, 261, 0, 0, 0);
			tssLabel.CenterY = tssBackground.CenterY;
		
			ifBackground.Layout(0, 0, 0, 0, 346, 123, 0, 0);
			ifValueLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
			ifLabel.Layout(0, 0, 0, 0, 405, 0, 0, 0);
			ifLabel.CenterY = ifBackground.CenterY;
		
			metricsLabel.Layout(0, 0, 0, 0, 25, 190, 0, 0);

            heartRateLabel.Layout(0, 0, 0, 0, 25, 221, 0, 0);
            heartRateUnitsLabel.Layout(0, 0, 0, 0, 26, 259, 0, 0);

            cadenceLabel.Layout(0, 0, 0, 0, 111, 221, 0, 0);
			cadenceUnitsLabel.Layout(0, 0, 0, 0, 111, 259, 0, 0);

			powerLabel.Layout(0, 0, 0, 0, 197, 221, 0, 0);
			powerUnitsLabel.Layout(0, 0, 0, 0, 195, 259, 0, 0);

			// For example, after the cycling Set, power sits at 197 and speed at 301. After the
			// running Set, power is inactive and pace takes x 197.
			if (powerLabel.Active)
			{
				speedLabel.Layout(0, 0, 0, 0, 301, 221, 0, 0);
				speedUnitsLabel.Layout(0, 0, 0, 0, 300, 259, 0, 0);
			}
			else 
			{
				speedLabel.Layout(0, 0, 0, 0, 197, 221, 0, 0);
				speedUnitsLabel.Layout(0, 0, 0, 0, 197, 259, 0, 0);
			}

			// The durations and the bottom stat row sit below the metric units. The stat row
			// starts at x 25 and steps right by 103 to 109.
			totalDuration.Layout(0, 0, 0, 0, 25, 294, 0, 0);
			movingDuration.Layout(0, 0, 0, 0, 236, 294, 0, 0);

			distanceLabel.Layout(0, 0, 0, 0, 25, 345, 0, 0);
			maxAltitudeLabel.Layout(0, 0, 0, 0, 128, 345, 0, 0);
			climbLabel.Layout(0, 0, 0, 0, 237, 345, 0, 0);
			workLabel.Layout(0, 0, 0, 0, 344, 345, 0, 0);
        }

        /// <summary>
        /// Only NaN counts as missing; infinities and negative values pass and are formatted as
        /// normal.
        /// </summary>
        bool IsValid(double value)
        {
            return !Double.IsNaN(value);
        }
    }
}
