/*
 * Shows one upcoming event as a card with its name, a start-time or countdown line, racer count,
 * route length and climb, and either a register/join button or a registered badge. Initialize
 * builds the child views once. SetEventData, called by the paired EventDetailPageViewController
 * that Awake adds, fills them in, and SetTime works out the start text and the button state from
 * GetServerTimeUtc. GetServerTimeUtc must be assigned before SetEventData because SetTime and
 * Update call it without a null check. Update re-runs SetTime during the final hour, and Register
 * hands the click to the controller and refreshes the button when registration succeeds.
 */
using System;
using System.Globalization;
using Sydenor.Backend.Event;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.UpcomingEvents
{
  public class EventDetailPageView : UIView
  {
    private const string RacersIconPath = "Images/Icons/icon-cyclist";
    private const string RouteLengthIconPath = "Images/Icons/icon-dist";
    private const string RouteUpClimbIconPath = "Images/Icons/icon-asc";
    private const string ClockIconPath = "Images/Icons/icon-clock";
    private const string CheckMarkIconPath = "Images/Icons/icon-checkmark";
    /// <summary>
    /// Raised only by UpdateRegistrationButton, and only when the register button switches between
    /// shown and hidden.
    /// </summary>
    public Action NavigationNeedsUpdate;
    public Func<DateTime> GetServerTimeUtc;
    /// <summary>
    /// Invoked by EventDetailPageViewController with true while an in-app registration runs and
    /// with false when it ends.
    /// </summary>
    public Action<bool> WaitingStateChanged;
    private UILabel eventNameLabel;
    private UIImageLabel registeredLabel;
    private UIImageLabel startsInLabel;
    private UIImageLabel racerCountLabel;
    private UIImageLabel routeLengthLabel;
    private UIImageLabel routeClimbLabel;
    /// <summary>
    /// Seconds to start as of the last refresh; Update compares against it so that SetTime runs at
    /// most about once a minute.
    /// </summary>
    private double lastUpdateSeconds;
    /// <summary>
    /// Cached by SetTime and reused by UpdateRegistrationButton, so a call from Register judges the
    /// button by the gap computed at the last SetTime, not by the current time.
    /// </summary>
    private TimeSpan timeToStart;
    private EventData eventData;
    /// <summary>
    /// Holds the result of the last Register call, so the view counts as registered even before
    /// eventData itself reflects the registration.
    /// </summary>
    private bool userJustRegistered;
    private UICachedRawImageView backgroundImageView;

    public EventDetailPageViewController Controller { get; private set; }

    public UIButton RegisterButton { get; private set; }

    private bool IsRegistered
    {
      get => userJustRegistered || eventData.IsUserRegistered(Controller.UserId);
    }

    protected override void Awake()
    {
      base.Awake();
      // The controller sits on the same GameObject and finds this view with GetComponent in its
      // own Awake.
      Controller = this.AddComponent<EventDetailPageViewController>();
    }

    protected override void Initialize()
    {
      base.Initialize();
      MaskChildren = true;
      // Hidden until SetEventData activates it.
      Active = false;
      backgroundImageView = Create<UICachedRawImageView>(transform, nameof (backgroundImageView));
      backgroundImageView.SetCornerRadius(16f);
      backgroundImageView.MaskChildren = true;
      // Stays inactive until SetBackgroundImageUrl receives a non-empty URL.
      backgroundImageView.Active = false;
      startsInLabel = ImageLabelFactory.Create(transform, fontSize: 19);
      startsInLabel.name = nameof (startsInLabel);
      startsInLabel.Label.Color = startsInLabel.Image.Color = Colors.White80;
      startsInLabel.Label.HorizontalAlignment = HorizontalAlignmentOptions.Left;
      startsInLabel.Label.VerticalAlignment = VerticalAlignmentOptions.Top;
      startsInLabel.HorizontalAlignment = HorizontalAlignment.Left;
      startsInLabel.Height = 24f;
      eventNameLabel = LabelFactory.Create(transform, 25);
      eventNameLabel.name = nameof (eventNameLabel);
      eventNameLabel.FontSizeMin = 14f;
      eventNameLabel.Color = Colors.White;
      eventNameLabel.HorizontalAlignment = HorizontalAlignmentOptions.Left;
      eventNameLabel.VerticalAlignment = VerticalAlignmentOptions.Top;
      eventNameLabel.OverflowMode = TextOverflowModes.Truncate;
      eventNameLabel.TextComponent.lineSpacing = -10f;
      // A two-line placeholder is set before TrimHeight, so the height is taken from two lines
      // rather than from the event name set later.
      eventNameLabel.Text = "xxx\nxxx";
      eventNameLabel.Width = 200f;
      eventNameLabel.TrimHeight();
      // Each stat shows "-" until SetEventData or SetRouteInfo supplies a value.
      racerCountLabel = CreateStatLabel("-", RacersIconPath, nameof (racerCountLabel), 15f, Colors.White);
      routeLengthLabel = CreateStatLabel("-", RouteLengthIconPath, nameof (routeLengthLabel), 12f, Colors.White);
      routeClimbLabel = CreateStatLabel("-", RouteUpClimbIconPath, nameof (routeClimbLabel), 12f, Colors.White);
      registeredLabel = CreateStatLabel(I18n.Dashboard.Get("upcomingEventRegisteredLabel"), CheckMarkIconPath, nameof (registeredLabel), 12f, Colors.Green);
      RegisterButton = ButtonFactory.CreateYellow(transform, "", (Sprite) null, ButtonSize.Plain, ButtonStyle.Plain);
      RegisterButton.name = nameof (RegisterButton);
      RegisterButton.OnClick.AddListener(new UnityAction(Register));
      RegisterButton.MinWidth = 0.0f;
      // Hidden until UpdateRegistrationButton chooses between it and registeredLabel.
      RegisterButton.Active = false;
    }

    protected override void Update()
    {
      base.Update();
      if (eventData == null)
        return;
      // Seconds until start by server time; the value is negative once the event has begun.
      double totalSeconds = eventData.StartTimeUtc.Subtract(GetServerTimeUtc()).TotalSeconds;
      // lastUpdateSeconds holds the gap measured at the last SetTime call.
      if (totalSeconds >= 3600.0 || totalSeconds >= lastUpdateSeconds - 60.0)
        return;
      // Example: after a refresh at 1800 s left, Update returns until fewer than 1740 s remain and
      // then refreshes; at 3600 s or more to go it never refreshes here.
      SetTime();
      // Replaces the value SetTime just stored with the gap measured in this frame's check.
      lastUpdateSeconds = totalSeconds;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();
      backgroundImageView.Size = Size;
      // The name and start-time lines share a 64-unit inset on both sides.
      eventNameLabel.Width = startsInLabel.Width = Width - 128f;
      eventNameLabel.Left = startsInLabel.Left = 64f;
      // Centres the start-time line and the name vertically as one block; for example, Height 200
      // with label heights 24 and 60 gives Top (200-24-60)/2 = 58.
      startsInLabel.Top = (Height - startsInLabel.Height - eventNameLabel.Height) * 0.5f;
      eventNameLabel.Top = startsInLabel.Bottom;
      // Every bottom-row item sits 24 units above the bottom edge.
      racerCountLabel.Bottom = routeLengthLabel.Bottom = routeClimbLabel.Bottom = registeredLabel.Bottom = RegisterButton.Bottom = Height - 24f;
      racerCountLabel.Left = 59f;
      // Stats are chained left to right with 10-unit gaps, so their widths must already be
      // trimmed, which SetEventData and SetRouteInfo do before asking for layout.
      routeLengthLabel.Left = racerCountLabel.Right + 10f;
      routeClimbLabel.Left = routeLengthLabel.Right + 10f;
      // The button and the registered badge share one right edge; UpdateRegistrationButton always
      // activates one and deactivates the other.
      RegisterButton.Right = registeredLabel.Right = Width - 24f;
    }

    public void SetEventData(EventData data)
    {
      Active = true;
      eventData = data;
      eventNameLabel.Text = data.Name;
      // When RacerIds is null the racer label keeps its previous text, which is "-" on first use.
      if (data.RacerIds != null)
      {
        racerCountLabel.Text = data.RacerIds.Count.ToString();
        racerCountLabel.TrimSize();
      }
      // SetTime reads eventData, so it must run after the assignment above.
      SetTime();
      NeedsLayoutChildren = true;
    }

    public void SetBackgroundImageUrl(string url)
    {
      backgroundImageView.Url = url;
      backgroundImageView.Active = !string.IsNullOrEmpty(backgroundImageView.Url);
    }

    private void SetTime()
    {
      DateTime serverTimeUtc = GetServerTimeUtc();
      bool showClockIcon = false;
      // Display strings use local time, while every comparison uses UTC server time.
      DateTime localStartTime = eventData.StartTimeUtc.ToLocalTime();
      timeToStart = eventData.StartTimeUtc.Subtract(serverTimeUtc);
      lastUpdateSeconds = timeToStart.TotalSeconds;
      // Branches in order: already started shows minutes since start, rounded (-4.6 min shows 5);
      // under an hour shows the Minutes component; under three hours picks the singular key below
      // two hours and passes Hours and Minutes (1 h 25 m gives "1", "25"); same UTC date shows the
      // today text plus local H:mm; anything later shows the full local date and time.
      if (timeToStart.TotalMinutes < 0.0)
        startsInLabel.Text = I18n.Dashboard.Get("upcomingEventStartedAgo", Mathf.Round((float) timeToStart.TotalMinutes * -1f).ToString(CultureInfo.InvariantCulture));
      else if (timeToStart.TotalHours < 1.0)
        startsInLabel.Text = I18n.Dashboard.Get("upcomingEventStartsInMinutes", timeToStart.Minutes.ToString(CultureInfo.InvariantCulture));
      else if (timeToStart.TotalHours < 3.0)
        startsInLabel.Text = I18n.Dashboard.Get(timeToStart.TotalHours < 2.0 ? "upcomingEventStartsInHour" : "upcomingEventStartsInHours", timeToStart.Hours.ToString(CultureInfo.InvariantCulture), timeToStart.Minutes.ToString(CultureInfo.InvariantCulture));
      else if (eventData.StartTimeUtc.Date == serverTimeUtc.Date)
      {
        // The same-day test compares the UTC dates of the start time and server time, while the
        // time shown is local.
        startsInLabel.Text = I18n.Dashboard.Get("upcomingEventToday") + " " + localStartTime.ToString("H:mm");
      }
      else
      {
        showClockIcon = true;
        string text;
        try
        {
          // If formatting with the current culture throws, the invariant culture is used instead.
          text = localStartTime.ToString(CultureInfo.CurrentCulture);
        }
        catch (Exception)
        {
          text = localStartTime.ToString(CultureInfo.InvariantCulture);
        }
        startsInLabel.Text = text;
      }
      // The clock icon appears only in the later-date branch.
      ToggleClockIcon(showClockIcon);
      UpdateRegistrationButton();
    }

    private void UpdateRegistrationButton()
    {
      bool active = RegisterButton.Active;
      // Registered users more than an hour out see the badge; within the final hour the button
      // always shows, with the Join now text, even if the user is registered.
      if (timeToStart.TotalMinutes > 60.0 && IsRegistered)
      {
        RegisterButton.Active = false;
        registeredLabel.Active = true;
      }
      else
      {
        RegisterButton.Active = true;
        registeredLabel.Active = false;
        RegisterButton.Text = timeToStart.TotalMinutes > 60.0 ? I18n.Dashboard.Get("upcomingEventRegisterButton") : I18n.Dashboard.Get("upcomingEventJoinNow");
        RegisterButton.SetPreferredWidth();
      }
      // Only a change in button visibility triggers NavigationNeedsUpdate; a change of text alone
      // does not.
      if (active == RegisterButton.Active)
        return;
      NavigationNeedsUpdate?.Invoke();
    }

    /// <summary>
    /// Builds one icon-plus-text stat, with the icon scaled to iconHeight at the sprite's aspect
    /// ratio, then trims it to its content so LayoutChildren can chain labels by their Right edges.
    /// </summary>
    private UIImageLabel CreateStatLabel(
      string text,
      string iconPath,
      string name,
      float iconHeight,
      Color color)
    {
      UIImageLabel label = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(iconPath), null as string, 14);
      label.name = name;
      label.Label.HorizontalAlignment = HorizontalAlignmentOptions.Left;
      label.Label.VerticalAlignment = VerticalAlignmentOptions.Middle;
      label.Image.Height = iconHeight;
      // Icon width is NativeSize.x / NativeSize.y * iconHeight. For a 30x60 sprite (x=30, y=60) at
      // height 12, that gives 30/60*12 = 6.
      label.Image.Width = label.Image.NativeSize.x / label.Image.NativeSize.y * iconHeight;
      label.Image.TrimSize();
      label.Image.Color = color;
      label.Label.Color = color;
      label.Space = 5f;
      label.Text = text;
      label.TrimSize();
      return label;
    }

    private void ToggleClockIcon(bool active)
    {
      if (active)
      {
        // The clock sprite is scaled to 15 units tall while keeping its aspect ratio.
        startsInLabel.Sprite = Resources.Load<Sprite>(ClockIconPath);
        startsInLabel.Image.Height = 15f;
        startsInLabel.Image.Width = startsInLabel.Image.NativeSize.x / startsInLabel.Image.NativeSize.y * 15f;
      }
      else
      {
        // Clearing the sprite and zeroing its size lets TrimSize shrink the label to just its
        // text.
        startsInLabel.Sprite = (Sprite) null;
        startsInLabel.Image.Height = 0.0f;
        startsInLabel.Image.Width = 0.0f;
      }
      startsInLabel.TrimSize();
    }

    /// <summary>
    /// The button is non-interactable while registration runs and is re-enabled in finally, even if
    /// the call throws.
    /// </summary>
    private async void Register()
    {
      RegisterButton.Interactable = false;
      try
      {
        // A false result overwrites any earlier true, which leaves IsRegistered depending on
        // eventData alone.
        userJustRegistered = await Controller.RegisterEvent(eventData);
        if (userJustRegistered)
          UpdateRegistrationButton();
      }
      finally
      {
        RegisterButton.Interactable = true;
      }
    }

    /// <summary>
    /// Receives preformatted strings from the controller; trimming first gives LayoutChildren the
    /// new widths to chain from.
    /// </summary>
    public void SetRouteInfo(string routeLength, string routeClimb)
    {
      routeLengthLabel.Text = routeLength;
      routeClimbLabel.Text = routeClimb;
      routeLengthLabel.TrimSize();
      routeClimbLabel.TrimSize();
      NeedsLayoutChildren = true;
    }
  }
}
