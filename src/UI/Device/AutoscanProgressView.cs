/*
 * Stacks a half-size biker image, a progress bar and a monospaced percent label in a fixed-width
 * column. Setting Value updates the bar and the label and requests a relayout. The image then
 * slides along the bar to mark how far the progress has gone.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device {
  public class AutoscanProgressView : UIView {
    private const string LoadingBikerPath = "Images/loadingBiker";
    
    private const int ContentWidth = 355;
    private const int Space  = 10;
    private const int Space2 = 31;
    
    private UIImage         image;
    private UIProgressBar   bar;
    private UILabel         percentLabel;
    protected override void Initialize() {
      base.Initialize();
      Width = ContentWidth;

      image = UIRect.Create<UIImage>(transform, nameof(image));
      image.Sprite = Resources.Load<Sprite>(LoadingBikerPath);
      // The image is shown at half its sprite's native size. The bar's width is derived from the
      // image width, so the image must be sized first.
      image.Size = image.NativeSize / 2;

      bar = ProgressBarFactory.Create(transform);
      bar.name = "bar";
      bar.Width = Width - image.Width;

      percentLabel = LabelFactory.Create(transform, 54, FontTypeFace.Monospaced);
      percentLabel.name = "percentLabel";
      percentLabel.Size = new Vector2(ContentWidth, 38);
      percentLabel.Alignment = TextAnchor.MiddleCenter;

      // Total height is summed once from the three stacked children and both gaps.
      Height = image.Height + Space + bar.Height + Space2 + percentLabel.Height;
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      image.Top = 0;
      bar.Top = image.Bottom + Space;
      percentLabel.Top = bar.Bottom + Space2;

      // The image centre follows the bar's fill fraction, so a bar value of 0.5 puts it at the
      // bar's midpoint. bar.Left here is still the position from before the next line recentres
      // the bar.
      image.CenterX = bar.Left + bar.Width * bar.Value;
      bar.CenterX = Width * 0.5f;
      percentLabel.CenterX = Width * 0.5f;

      bar.NeedsLayoutChildren = true;
      bar.LayoutChildrenIfNeeded();
    }

    public float ProgressBarCenterX {
      // Moves the whole view so that the bar's centre, not the view's centre, lands on the given
      // x.
      set => CenterX = value + (Width * 0.5f - bar.CenterX);
    }

    public float ProgressBarCenterY {
      set => CenterY = value + (Height * 0.5f - bar.CenterY);
    }

    public float Value {
      set {
        // The input is a percentage from 0 to 100 and is scaled to the bar's 0–1 fraction. For
        // example, 40 becomes 0.4, while the label shows the formatted 40.
        bar.Value          = value * 0.01f;
        percentLabel.Text  = PercentFormatter.Format(value, UnitFormat.Style2);
        NeedsLayoutChildren = true;
      }
    }

  }
}
