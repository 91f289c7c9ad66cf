/*
 * A screen shown during device calibration, with a title bar and close button above a centred
 * status label. The label starts out with the screen title text. The CalibrationScreenController
 * added in Awake is exposed so callers can reach it. SetStatus replaces the label text.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device {
  public class CalibrationScreen : Common.Screens.BaseScreen {
    private const int TitleHeight = 99;
    private DevicesTitleView titleView;
    private UILabel calibrationStatusLabel;
    public CalibrationScreenController Controller { get; private set; }

    protected override void Awake() {
      base.Awake();
      Controller = gameObject.AddComponent<CalibrationScreenController>();
    }

    protected override void Initialize() {
      base.Initialize();
      CloseOnEscape = true;
            
      titleView = UIRect.Create<DevicesTitleView>(transform, nameof(titleView));
      titleView.SetTitle(I18n.Settings.Get("devicesCalibrationScreenTitle"));
      // The close button closes the screen directly, without any callback to the controller.
      titleView.CloseButtonAction = Close;
      titleView.Height = TitleHeight;
            
      calibrationStatusLabel = Factories.LabelFactory.Create(transform, 19);
      calibrationStatusLabel.name = nameof(calibrationStatusLabel);
      calibrationStatusLabel.Width = 500f;
      calibrationStatusLabel.Height = 200f;
      calibrationStatusLabel.Color = Colors.Black;
      calibrationStatusLabel.Alignment = TextAnchor.MiddleCenter;
      calibrationStatusLabel.Text = I18n.Settings.Get("devicesCalibrationScreenTitle");
    }

    protected override void LayoutChildren() {
      base.LayoutChildren();
      titleView.Width = Width;
      // The fixed 500×200 label is centred on the whole screen, title bar height included.
      calibrationStatusLabel.CenterX = Width * 0.5f;
      calibrationStatusLabel.CenterY = Height * 0.5f;

    }

    /// <summary>
    /// Only the text changes; the label keeps its fixed 500×200 size.
    /// </summary>
    public void SetStatus(string statusText) {
      calibrationStatusLabel.Text = statusText;
    }
  }
}
