using System;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Magnet
{
  /// <summary>
  /// Compact leader-gap panel: the left half shows the time gap in white, and the right half, on a
  /// dark gray background, shows the drafting power savings in yellow.
  /// </summary>
  public class SimpleMagnetView : MagnetViewBase
  {
    private UILabel timeLossValueLabel;
    private UILabel timeLossLabel;

    private UILabel powerSavingsValueLabel;
    private UILabel powerSavingsLabel;

    /// <summary>
    /// Parent of the power savings labels, so their layout anchors are relative to the right half
    /// rather than the whole view.
    /// </summary>
    private UIView powerSavingsBackground;

    protected override void Initialize()
    {
      base.Initialize();

      // Size, background color, and corner radius of the view.
      Size = new Vector2(200, 70);
      BackgroundColor = Colors.Black;
      SetCornerRadius(16f);

      // The power savings subview. This subview should have a fixed background
      // color of dark gray color.
      this.powerSavingsBackground = UIView.Create<UIView>(this.transform, null);
      this.powerSavingsBackground.Size = new Vector2(100, 70);
      this.powerSavingsBackground.BackgroundColor = Colors.DarkGray;
      this.powerSavingsBackground.SetCornerRadius(16f);

      // TIME LOSS/GAIN GROUP

      // Label for the value component of this label pair. The value
      // auto-sizes to fit both negative and positive values.
      timeLossValueLabel = LabelFactory.Create(transform, 36, FontTypeFace.Monospaced);
      timeLossValueLabel.Color = Colors.White;
      timeLossValueLabel.Size = new Vector2(90, 50);
      timeLossValueLabel.Alignment = TextAnchor.MiddleRight;
      timeLossValueLabel.EnableAutoSizing = true;
      timeLossValueLabel.FontSizeMax = 36f;

      // Description label describing what is the value in the value label.
      timeLossLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
      timeLossLabel.Color = Colors.White;
      timeLossLabel.Size = new Vector2(100, 10);
      timeLossLabel.Alignment = TextAnchor.MiddleCenter;

      // POWER SAVINGS/OUTPUT

      // Label with the value of power savings.
      powerSavingsValueLabel = LabelFactory.Create(this.powerSavingsBackground.transform, 36, FontTypeFace.Monospaced);
      powerSavingsValueLabel.Color = Colors.Yellow;
      powerSavingsValueLabel.Size = new Vector2(90, 50);
      powerSavingsValueLabel.Alignment = TextAnchor.MiddleRight;
      powerSavingsValueLabel.EnableAutoSizing = true;
      powerSavingsValueLabel.FontSizeMax = 36f;

      // Description label describing the value in the value label.
      powerSavingsLabel = LabelFactory.Create(this.powerSavingsBackground.transform, 12, FontTypeFace.Proportional);
      powerSavingsLabel.Color = Colors.Yellow;
      powerSavingsLabel.Text = I18n.Training.Get("magnetViewPowerSavings");
      powerSavingsLabel.Size = new Vector2(100, 10);
      powerSavingsLabel.Alignment = TextAnchor.MiddleCenter;
      // Keeps the disconnected overlay drawn above the labels created here, since children added
      // later would otherwise cover it.
      leaderDisconnectedOverlay.SetAsLastSibling();
    }

    /// <summary>
    /// A positive gap means behind the leader, while zero or negative reads as ahead; the value is
    /// shown unsigned, because the description label carries the direction.
    /// </summary>
    public override void UpdateMainRider(double gapSeconds, double savings)
    {
      timeLossLabel.Text = gapSeconds > 0
        ? I18n.Training.Get("magnetViewBehindLeader")
        : I18n.Training.Get("magnetViewAheadOfLeader");
      timeLossValueLabel.Text = PeldaRia.Utils.Formatters.TimeFormatter.Format(
        Math.Abs(gapSeconds),
        PeldaRia.Utils.Formatters.TimeFormat.FORMAT_SECONDS);
      // Savings is printed rounded to whole percent without scaling, so 12.6 shows as "13%".
      powerSavingsValueLabel.Text = string.Format("{0:0}%", savings);
    }


    // The layout for subelements.
    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      // Anchors the savings background to the right edge; with its fixed width of 100 it covers
      // the right half of the 200-wide view.
      powerSavingsBackground.Layout(1, 1, 1, 1, 0, 0, 0, 0);

      // Both value labels use the same anchors but sit in different parents, so one lands in the
      // left half and the other in the right half.
      timeLossValueLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 5);
      timeLossLabel.Layout(0.25f, 1, 0.5f, 1, 0, 0, 0, 10);

      powerSavingsValueLabel.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 5);
      powerSavingsLabel.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);
    }
  }
}
