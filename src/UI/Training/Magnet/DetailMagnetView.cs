using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Magnet
{
  /// <summary>
  /// Wide leader-gap panel: a track from the leader (left end) to the largest allowed gap (right
  /// end) with a pin for the main rider and one for each other group rider, and the time gap and
  /// drafting savings as text under it.
  /// </summary>
  public class DetailMagnetView : MagnetViewBase
  {
    private const float TrackInset = 16f;
    private const float PinSize = 10f;

    private UIView track;
    private UIView mainRiderPin;
    private UILabel timeGapLabel;
    private UILabel powerSavingsLabel;
    private readonly List<UIView> otherRiderPins = new List<UIView>();

    // Gap of the main rider in seconds, and of each shown other rider, set by the updates.
    private double mainRiderGap;
    private readonly List<double> otherRiderGaps = new List<double>();

    /// <summary>
    /// The gap in seconds that the right end of the track stands for.
    /// </summary>
    public float MaxGapSeconds { get; set; } = 30f;

    protected override void Initialize()
    {
      base.Initialize();

      Size = new Vector2(360, 70);
      BackgroundColor = Colors.Black;
      SetCornerRadius(16f);

      track = UIView.Create<UIView>(transform, null);
      track.Size = new Vector2(Width - 2 * TrackInset, 4);
      track.BackgroundColor = Colors.DarkGray;

      mainRiderPin = CreatePin(Colors.Yellow);

      timeGapLabel = LabelFactory.Create(transform, 14, FontTypeFace.Monospaced);
      timeGapLabel.Color = Colors.White;
      timeGapLabel.Size = new Vector2(Width / 2 - TrackInset, 20);
      timeGapLabel.Alignment = TextAnchor.MiddleLeft;

      powerSavingsLabel = LabelFactory.Create(transform, 14, FontTypeFace.Monospaced);
      powerSavingsLabel.Color = Colors.Yellow;
      powerSavingsLabel.Size = new Vector2(Width / 2 - TrackInset, 20);
      powerSavingsLabel.Alignment = TextAnchor.MiddleRight;

      leaderDisconnectedOverlay.SetAsLastSibling();
    }

    /// <summary>
    /// A positive gap means behind the leader; the text carries the direction, the value is shown
    /// unsigned.
    /// </summary>
    public override void UpdateMainRider(double gapSeconds, double savings)
    {
      mainRiderGap = gapSeconds;
      string direction = gapSeconds > 0
        ? I18n.Training.Get("magnetViewBehindLeader")
        : I18n.Training.Get("magnetViewAheadOfLeader");
      timeGapLabel.Text = TimeFormatter.Format(
        Math.Abs(gapSeconds),
        TimeFormat.FORMAT_SECONDS) + " " + direction;
      powerSavingsLabel.Text = string.Format("{0:0}% ", savings) + I18n.Training.Get("magnetViewPowerSavings");
      NeedsLayoutChildren = true;
    }

    /// <summary>
    /// Places a pin for each other rider. A rider's gap to the leader is the main rider's time
    /// gap scaled by the rider's distance behind the leader over the main rider's.
    /// </summary>
    public void UpdateOtherRiders(IList<IRouteRider> riders, double mainRiderTimeGap, double mainRiderRouteDistance, double leaderRouteDistance)
    {
      while (otherRiderPins.Count < riders.Count)
      {
        UIView pin = CreatePin(Colors.White);
        mainRiderPin.SetAsLastSibling();
        leaderDisconnectedOverlay.SetAsLastSibling();
        otherRiderPins.Add(pin);
      }

      double mainRiderBehind = leaderRouteDistance - mainRiderRouteDistance;
      otherRiderGaps.Clear();
      for (int i = 0; i < otherRiderPins.Count; i++)
      {
        otherRiderPins[i].Active = i < riders.Count;
        if (i < riders.Count)
        {
          double behind = leaderRouteDistance - riders[i].RouteDistance;
          otherRiderGaps.Add(Math.Abs(mainRiderBehind) > 0.001 ? mainRiderTimeGap * behind / mainRiderBehind : 0);
        }
      }
      NeedsLayoutChildren = true;
    }

    private UIView CreatePin(Color color)
    {
      UIView pin = UIView.Create<UIView>(transform, null);
      pin.Size = new Vector2(PinSize, PinSize);
      pin.BackgroundColor = color;
      pin.SetCornerRadius(PinSize / 2);
      return pin;
    }

    // The x of a gap on the track: 0 s at the left end, MaxGapSeconds (or more) at the right end;
    // a rider ahead of the leader stays at the left end.
    private float GapToX(double gapSeconds)
    {
      float ratio = MaxGapSeconds > 0 ? Mathf.Clamp01((float)(gapSeconds / MaxGapSeconds)) : 0f;
      return track.Left + ratio * track.Width;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      track.Layout(0.5f, 0, 0.5f, 0, 0, 18, 0, 0);

      for (int i = 0; i < otherRiderGaps.Count; i++)
      {
        otherRiderPins[i].CenterX = GapToX(otherRiderGaps[i]);
        otherRiderPins[i].CenterY = track.CenterY;
      }
      mainRiderPin.CenterX = GapToX(mainRiderGap);
      mainRiderPin.CenterY = track.CenterY;

      timeGapLabel.Layout(0, 1, 0, 1, TrackInset, 0, 0, 10);
      powerSavingsLabel.Layout(1, 1, 1, 1, 0, 0, TrackInset, 10);
    }
  }
}
