/*
 * Provides the shared base for a 200 by 80 rounded black panel that shows live training values
 * and, when no device is connected, a dark overlay with a connect-trainer button over them. Awake
 * attaches a CurrentValuesViewController to the same object; that controller later pushes values,
 * units and overlay visibility into this view. Initialize builds the overlay, the button and the
 * cadence label, and registers the label in deviceSourceViews. UpdateValue finds labels only
 * through that dictionary, and it dereferences heartRateIcon and cadenceIcon, which this class
 * never creates.
 */
using System.Collections.Generic;
using PeldaRia.UI.Controller;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using Sydenor.Backend;
using Sydenor.UI.Factories;
using Sydenor.UI.Device;
using I18n = Sydenor.I18n;
using Sydenor.Backend.User;

namespace Sydenor.UI.Common.CurrentValues
{
    public abstract class CurrentValuesViewBase : UIButton
    {
        private const int ViewWidth = 200;
        private const int ViewHeight = 80;
        protected const string AssetsPathFormat = "Images/Icons/{0}";
        protected const string HeartIcon = "icon-heart";

        /// <summary>
        /// Maps each attribute to the label that displays it; an attribute with no entry is ignored
        /// by UpdateValue.
        /// </summary>
        protected readonly Dictionary<UiSydenorAttribute, UILabel> deviceSourceViews = new Dictionary<UiSydenorAttribute, UILabel>();

        protected UILabel heartRateLabel;
        protected UILabel heartRateZoneLabel;
        protected UIImage heartRateIcon;

        protected UIView connectTrainerOverlay;

        protected UILabel cadenceLabel;
        protected UIImage cadenceIcon;

        protected UnitSystem unitSystem;

        public CurrentValuesViewController Controller { get; set; }
        public UIButton ConnectTrainerButton { get; private set; }

        /// <summary>
        /// Run by the panel's own click listener added in Initialize; while it is null, a click
        /// does nothing.
        /// </summary>
        public System.Action ConnectTrainerAction { private get; set; }

        protected override void Awake()
        {
            base.Awake();

            Controller = gameObject.AddComponent<CurrentValuesViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = new UnityEngine.Vector2(ViewWidth, ViewHeight);

            BackgroundColor = Colors.Black;
            SetCornerRadius(16f);

            OnClick.AddListener(() => { ConnectTrainerAction?.Invoke(); });

            connectTrainerOverlay = UIRect.Create<UIView>(transform, "connectTrainerOverlay");
            connectTrainerOverlay.Size = Size;
            connectTrainerOverlay.BackgroundColor = Colors.Black80;
            connectTrainerOverlay.SetCornerRadius(16f);

            ConnectTrainerButton = ButtonFactory.CreateOrange(connectTrainerOverlay.transform,
                I18n.Other.Get("connectTrainerButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            ConnectTrainerButton.name = "ConnectTrainerButton";
            // The button is neither interactable nor a raycast target, so it only shows its text
            // and does not react to clicks itself; clicks on the panel run ConnectTrainerAction
            // instead.
            ConnectTrainerButton.ButtonComponent.interactable = false;
            ConnectTrainerButton.RaycastTarget = false;

            cadenceLabel = LabelFactory.Create(transform, null, 18, FontTypeFace.Monospaced);
            cadenceLabel.name = "cadenceLabel";
            cadenceLabel.Color = Colors.White;
            cadenceLabel.Size = new UnityEngine.Vector2(35, 22);
            cadenceLabel.Alignment = UnityEngine.TextAnchor.MiddleRight;
            deviceSourceViews.Add(UiSydenorAttribute.Cadence, cadenceLabel);

            gameObject.AddComponent<MouseOverPointer>();
        }

        /// <summary>
        /// For HeartRateZone and PowerZone the label is shown whenever value is a number and hidden
        /// on NaN; every other label follows support. The heart rate and cadence icons follow
        /// support. Example: Cadence with NaN and support true stays visible and shows N/A, while
        /// HeartRateZone with NaN is hidden.
        /// </summary>
        public virtual void UpdateValue(UiSydenorAttribute attribute, double value, bool support)
        {
            var valueView = GetDeviceSourceView(attribute);
            if (valueView == null) return;

            if (attribute == UiSydenorAttribute.HeartRateZone)
            {
                heartRateIcon.Active = support;
            }
            else if (attribute == UiSydenorAttribute.Cadence)
            {
                cadenceIcon.Active = support;
            }

            if (attribute == UiSydenorAttribute.HeartRateZone)
            {
                valueView.Active = !double.IsNaN(value);
            }
            else if (attribute == UiSydenorAttribute.PowerZone)
            {
                valueView.Active = !double.IsNaN(value);
            }
            else
            {
                valueView.Active = support;
            }

            // Formatting uses the unitSystem stored by SetUnits; before the first call it holds
            // the enum's default value.
            valueView.Text = double.IsNaN(value)
                ? "N/A"
                : attribute.FormatAttributeValue(value, unitSystem);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            ConnectTrainerButton.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 0f, 0f);
        }

        /// <summary>
        /// Hiding the overlay uncovers the values; the controller calls this on each refresh,
        /// passing whether a device is missing.
        /// </summary>
        public void ShowConnectButton(bool visible = true)
        {
            connectTrainerOverlay.Hidden = !visible;
        }

        protected UILabel GetDeviceSourceView(UiSydenorAttribute attribute)
        {
            // Returns null for an attribute with no registered label, which makes UpdateValue
            // return early.
            return deviceSourceViews.GetValueOrDefault(attribute);
        }

        /// <summary>
        /// Only stores the units; each label shows them the next time its value is updated.
        /// </summary>
        public virtual void SetUnits(UnitSystem unitSystem)
        {
            this.unitSystem = unitSystem;
        }
    }
}
