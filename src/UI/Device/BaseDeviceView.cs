/*
 * A base view for one device row. Initialize builds an icon, name and type labels, and a round
 * signal badge. It also builds a connection status label and two classic-trainer labels for
 * trainer name and tire size. Subclasses lay these out. The setters fill them from a source type,
 * a connection status, a signal strength and optional trainer data, and most of them request a
 * relayout. Clear resets the name, status and signal.
 */
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Trainers;
using Sydenor.UI.Device.TireSize;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device {
  public abstract class BaseDeviceView : UIView {

    /// <summary>
    /// Set by SetSourceType. SetConnectionStatus reads it to choose the text shown when there is no
    /// status.
    /// </summary>
    protected DeviceSourceType  Type;
    protected const int TrainerLabelWidth = 225;
    /// <summary>
    /// Holds the last value passed to SetSignalStrength, even when that value was invalid and the
    /// badge is hidden.
    /// </summary>
    protected Backend.Device.SignalStrength SignalStrength { get; private set; }
    protected const int TireLabelWidth = 200;
    
    protected UILabel nameLabel;
    protected UILabel typeLabel;
    protected UIImage iconImage;
    protected UIImageView signalImageView;
    protected UIImageLabel connectionStatusLabel;

    protected UILabel classicTrainerLabel;
    protected UILabel tireSizeLabel;
    private bool showTrainer;

    // ------------------------------------------------------------------------
    // UIView
    // ------------------------------------------------------------------------
    protected override void Initialize() {
      base.Initialize();

      iconImage     = UIRect.Create<UIImage>(transform, nameof(iconImage));
      iconImage.Color = Colors.Black25;

      nameLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
      nameLabel.name       = nameof(nameLabel);
      nameLabel.Color      = Colors.Black;
      nameLabel.Alignment  = TextAnchor.MiddleLeft;

      typeLabel = LabelFactory.Create(transform, 16);
      typeLabel.name       = nameof(typeLabel);
      typeLabel.Color      = Colors.Black;
      typeLabel.Alignment  = TextAnchor.MiddleLeft;

      signalImageView = UIRect.Create<UIImageView>(transform, nameof(signalImageView));
      signalImageView.name   = nameof(signalImageView);
      signalImageView.Size   = new Vector2(44, 44);
      signalImageView.Insets = new Insets(10, 13, 10, 12);
      signalImageView.BackgroundColor = Colors.Black;
      signalImageView.Color           = Colors.White;
      signalImageView.SetCornerRadius(float.MaxValue);
      // The badge stays hidden until SetSignalStrength receives a valid value.
      signalImageView.Hidden = true;

      connectionStatusLabel = ImageLabelFactory.Create(transform, 19);
      connectionStatusLabel.name = nameof(connectionStatusLabel);
      connectionStatusLabel.Label.Color     = Colors.Black;
      connectionStatusLabel.Label.Alignment = TextAnchor.MiddleLeft;

      classicTrainerLabel = LabelFactory.Create(transform, 16);
      classicTrainerLabel.name      = nameof(classicTrainerLabel);
      classicTrainerLabel.Size      = new Vector2(TrainerLabelWidth, 30);
      classicTrainerLabel.Alignment = TextAnchor.MiddleLeft;
      classicTrainerLabel.Color     = Colors.Black;
      
      tireSizeLabel = LabelFactory.Create(transform, 14);
      tireSizeLabel.name      = nameof(tireSizeLabel);
      tireSizeLabel.Size      = new Vector2(TireLabelWidth, 20);
      tireSizeLabel.Alignment = TextAnchor.MiddleLeft;
      tireSizeLabel.Color     = Colors.Black;
    }

    public virtual bool ShowTrainer {
      get => showTrainer;
      set {
        // The trainer labels are toggled and a relayout is requested only when the value actually
        // changes.
        if (value == showTrainer) return;
        showTrainer = value;
        ShowClassicTrainerViews(ShowTrainer);
        NeedsLayoutChildren = true;
      }
    }

    public virtual void Clear() {
      // A null name becomes an empty label, and a null status falls through to the type-dependent
      // default text.
      SetName(null);
      SetConnectionStatus(null);
      SetSignalStrength(null);
    }

    public virtual void SetName(string value) {
      nameLabel.Text = value ?? "";
    }

    public virtual void SetConnectionStatus(Backend.Device.DeviceConnectionStatus? value) {
      // With no status, heart rate, cycling cadence, controllable trainer and running cadence
      // sources show the localized optional text. All other types show nothing. A relayout follows
      // in every case.
      switch (value) {
        case Backend.Device.DeviceConnectionStatus.Connected:
          connectionStatusLabel.Text = I18n.Settings.Get("devicesConnected");
          break;
        case Backend.Device.DeviceConnectionStatus.Connecting:
          connectionStatusLabel.Text = I18n.Settings.Get("devicesConnecting");
          break;
        case Backend.Device.DeviceConnectionStatus.Disconnected:
          connectionStatusLabel.Text = I18n.Settings.Get("devicesDisconnected");
          break;
        default:
          switch (Type) {
            case DeviceSourceType.HeartRate:
            case DeviceSourceType.CyclingCadence:
            case DeviceSourceType.CyclingControllable:
            case DeviceSourceType.RunningCadence:
              connectionStatusLabel.Text = I18n.Settings.Get("optional");
              break;
            default: connectionStatusLabel.Text = ""; break;
          }
          break;
      }
      NeedsLayoutChildren = true;
    }

    public virtual void SetSignalStrength(Backend.Device.SignalStrength signalStrength) {
      SignalStrength = signalStrength;

      // An invalid strength hides the badge but leaves its previous sprite assigned.
      if (!Backend.Device.SignalStrength.IsValid(signalStrength)) {
        signalImageView.Hidden = true;
        return;
      }
      
      signalImageView.Hidden = false;
      signalImageView.Sprite = Utils.GetSignalStrengthSprite(signalStrength);
    }
    
    public virtual void SetSourceType(DeviceSourceType value) {
      Type = value;

      var displayName = value.DisplayName();
      iconImage.Sprite = value.IconImage();
      // The icon is drawn at a quarter of its sprite's native size.
      iconImage.Size   = iconImage.NativeSize / 4;
      // Cycling power gets a 90-high, word-wrapped type label. This is not reverted if the type is
      // later changed on the same view.
      if (Type == DeviceSourceType.CyclingPower) {
        typeLabel.Height = 90;
        typeLabel.EnableWordWrapping = true;
      }
      typeLabel.Text   = displayName;
      NeedsLayoutChildren = true;
    }


    public virtual void SetTrainerData(TrainerData trainer, TireSize.TireSize tireSize) {
      // A null trainer hides the trainer labels and ignores tireSize. With a trainer, tireSize is
      // dereferenced and must not be null.
      if (trainer == null) {
        ShowTrainer = false;
        return;
      }

      ShowTrainer = true;
      // For example, brand "A", name "B" and resistance level 3 give "A B (3)". Without a level
      // the text is "A B".
      var resistanceString = trainer.ResistanceLevel == null ? "" : $" ({trainer.ResistanceLevel})";
      classicTrainerLabel.Text = $"{trainer.Brand} {trainer.Name}{resistanceString}";
      tireSizeLabel.Text = tireSize.Name;
    }

    /// <summary>
    /// Virtual, so subclasses can show or hide further trainer views together with these two
    /// labels.
    /// </summary>
    protected virtual void ShowClassicTrainerViews(bool show) {
      classicTrainerLabel.Active = show;
      tireSizeLabel.Active = show;
    }
  }
}
