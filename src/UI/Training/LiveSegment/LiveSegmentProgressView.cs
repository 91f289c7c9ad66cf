/*
 * Draws a rounded panel with a live segment's name, a progress bar and time and distance gap
 * texts, and fades it in and out. Initialize builds the subviews at a fixed 200×80 size,
 * LayoutChildren positions them, and the setters update the text and the bar width. Show and Hide
 * share the showing and hiding flags, so a call in one direction stops a running fade in the other
 * before it acts. The completed callback runs at once when alpha already matches the target or the
 * change is not animated; otherwise it runs from the fade's completion callback.
 */
using System;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.LiveSegment
{
  public class LiveSegmentProgressView : UIView
  {
    /// <summary>
    /// Default panel size. Initialize derives the content width from Width, so with these values
    /// the content is 200 − 2×16 = 168 wide.
    /// </summary>
    private const float DefaultWidth = 200.0f;
    private const float DefaultHeight = 80.0f;
    /// <summary>
    /// Height left below the dark foreground for the text rows: with a height of 80 the foreground
    /// is 40 tall and the name and time rows fill the lower 40.
    /// </summary>
    private const float ForegroundBottomInset = 40f;
    private const float HorizontalInset = 16.0f;

    /// <summary>
    /// Gap between the outline and the fill on each side, so the fill is 16 − 2×4 = 8 tall and at
    /// most 168 − 8 = 160 wide.
    /// </summary>
    private const float ProgressBarInset = 4;

    // Duration of the animation with which it is appearing or disappearing.
    private const float AlphaAnimationDuration = 0.5f;

    // View parts
    private UIView foregroundView;

    private UIView progressBarOutline;

    private UIView progressBar;


    private UILabel segmentNameLabel;

    private UILabel distanceLabel;

    private UILabel timeLabel;

    /// <summary>
    /// Fraction of the segment done, kept in [0, 1] by SetProgress.
    /// </summary>
    private float progress;

    /// <summary>
    /// True while an animated Show is running; Hide and a non-animated Show clear it.
    /// </summary>
    private bool showing;

    /// <summary>
    /// True while an animated Hide is running; Show clears it, and so does the end of the fade.
    /// </summary>
    private bool hiding;

    protected override void Initialize()
    {
      base.Initialize();

      Size = new Vector2(DefaultWidth, DefaultHeight);
      BackgroundColor = Colors.DarkGray;
      SetCornerRadius(HorizontalInset);

      float width = Width - 2 * HorizontalInset;
      float height = 20;

      // Main dark container.
      {
        foregroundView = UIView.Create<UIView>(transform, "foregroundView");
        foregroundView.SetCornerRadius(HorizontalInset);
        foregroundView.BackgroundColor = Colors.Black;
      }

      // Segment progress bar

      {
        // Outline
        progressBarOutline = UIView.Create<UIView>(foregroundView.transform, "progressBarOutline");
        // The outline's height reuses HorizontalInset (16), and its width is the content width.
        progressBarOutline.Height = HorizontalInset;
        progressBarOutline.Width = width;
        progressBarOutline.BackgroundColor = Color.clear;
        progressBarOutline.BorderWidth = 2;
        progressBarOutline.BorderColor = Colors.DarkGray;
        progressBarOutline.SetCornerRadius(float.MaxValue);

        // Filling
        progressBar = UIView.Create<UIView>(progressBarOutline.transform, "progressBar");
        progressBar.Height = (progressBarOutline.Height - 2 * ProgressBarInset);
        progressBar.BackgroundColor = Colors.Strava;
        progressBar.SetCornerRadius(float.MaxValue);
      }

      // Segment name label

      {
        segmentNameLabel = UIView.Create<UILabel>(transform, "segmentNameLabel");
        segmentNameLabel.Size = new Vector2(width, height);
        segmentNameLabel.Font = Fonts.WorkSansBold;
        segmentNameLabel.FontSize = 12;
        segmentNameLabel.Alignment = TextAnchor.MiddleLeft;
        segmentNameLabel.Color = Colors.White;
        segmentNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
        segmentNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      }

      // Distance gap label

      {
        distanceLabel = UIView.Create<UILabel>(transform, "distanceLabel");
        distanceLabel.Size = new Vector2(width, height);
        distanceLabel.Font = Fonts.WorkSansBold;
        distanceLabel.FontSize = 12;
        // Right alignment puts the distance at the right end of the bottom row, where the time
        // label sits on the left.
        distanceLabel.Alignment = TextAnchor.UpperRight;
        distanceLabel.Color = Colors.White;
        distanceLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
        distanceLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      }

      // Time Gap label

      {
        timeLabel = UIView.Create<UILabel>(transform, "timeLabel");
        timeLabel.Size = new Vector2(width, height);
        timeLabel.Font = Fonts.WorkSansBold;
        timeLabel.FontSize = 12;
        timeLabel.Alignment = TextAnchor.UpperLeft;
        timeLabel.Color = Colors.White;
        timeLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
        timeLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      }
    }

    // Public methods

    public void SetName(string name)
    {
      segmentNameLabel.Text = name;
    }

    public void SetProgress(float value)
    {
      // Clamping means 1.3 draws a full bar and −0.2 draws an empty one.
      progress = Mathf.Clamp01(value);
      // The width is set here without waiting for layout; for example, 0.25 gives 0.25 × 160 = 40.
      progressBar.Width = CalculateProgressBarWidth();
    }

    public void SetDistance(string distance)
    {
      distanceLabel.Text = distance;
    }

    public void SetTime(string time)
    {
      timeLabel.Text = time;
    }

    public void Show(bool animated = false, Action completed = null)
    {
      // Stops a running fade-out first, so the view is no longer marked as hiding.
      if (hiding)
      {
        StopAlphaAnimation();
        hiding = false;
      }

      // Already fully visible, so it finishes now and reports completion.
      if (Alpha == 1f)
      {
        showing = false;
        if (completed != null)
        {
          completed();
        }

        return;
      }

      if (animated)
      {
        // A fade-in is already running, so this call returns without invoking its own completed
        // callback.
        if (showing)
        {
          return;
        }

        showing = true;

        // The duration scales with the alpha still to gain: from 0.4 it is 0.6 × 0.5 = 0.3 s.
        var duration = Mathf.Clamp01(1 - Alpha) * AlphaAnimationDuration;
        SetAlphaAnimated(1, duration, () =>
        {
          showing = false;
          if (completed != null)
          {
            completed();
          }
        });
      }
      else
      {
        StopAlphaAnimation();
        Alpha = 1;
        showing = false;
        if (completed != null)
        {
          completed();
        }
      }
    }


    public void Hide(bool animated = false, Action completed = null)
    {
      if (showing)
      {
        StopAlphaAnimation();
        showing = false;
      }

      // Already fully transparent, so it finishes now and reports completion.
      if (Alpha == 0f)
      {
        hiding = false;
        if (completed != null)
        {
          completed();
        }

        return;
      }

      if (animated)
      {
        if (hiding)
        {
          return;
        }

        hiding = true;

        // The duration scales with the current alpha: from 0.4 it is 0.4 × 0.5 = 0.2 s.
        var duration = Mathf.Clamp01(Alpha) * AlphaAnimationDuration;
        SetAlphaAnimated(0, duration, () =>
        {
          hiding = false;
          if (completed != null)
          {
            completed();
          }
        });
      }
      else
      {
        StopAlphaAnimation();
        Alpha = 0;
        hiding = false;
        if (completed != null)
        {
          completed();
        }
      }
    }

    // Layout

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      foregroundView.Size = new Vector2(Width, Height - ForegroundBottomInset);
      foregroundView.Position = Vector2.zero;

      // The outline is a child of the foreground, so centring uses the foreground's own size.
      progressBarOutline.Center = foregroundView.Size / 2;

      progressBar.Left = ProgressBarInset;
      // The fill is a child of the outline, so this centres it vertically inside the outline.
      progressBar.CenterY = progressBarOutline.Height / 2;

      timeLabel.Left = HorizontalInset;
      timeLabel.Bottom = Height;

      distanceLabel.Left = HorizontalInset;
      // Time and distance share one row at the bottom edge, and their alignments keep the two
      // texts apart.
      distanceLabel.Bottom = Height;

      segmentNameLabel.Left = HorizontalInset;
      // The name sits directly above the time row, so with 20-high labels it takes the 20 units
      // above the bottom 20-unit row.
      segmentNameLabel.Bottom = timeLabel.Top;
    }

    // Implementation

    private float CalculateProgressBarWidth()
    {
      return progress * (progressBarOutline.Width - 2 * ProgressBarInset);
    }
  }
}
