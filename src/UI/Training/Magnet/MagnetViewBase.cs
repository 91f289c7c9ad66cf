using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Magnet
{
  /// <summary>
  /// Group ride panel of the main rider's gap to the leader; a dark overlay with a text covers it
  /// while the leader is disconnected.
  /// </summary>
  public abstract class MagnetViewBase : UIView
  {
    /// <summary>
    /// Covers the whole view; subclasses keep it above their own children.
    /// </summary>
    protected UIView leaderDisconnectedOverlay;

    private UILabel leaderDisconnectedLabel;

    protected override void Initialize()
    {
      base.Initialize();

      leaderDisconnectedOverlay = Create<UIView>(transform, "LeaderDisconnectedOverlay");
      leaderDisconnectedOverlay.BackgroundColor = Colors.Black70;
      leaderDisconnectedOverlay.Active = false;

      leaderDisconnectedLabel = LabelFactory.Create(leaderDisconnectedOverlay.transform, 14, FontTypeFace.Proportional);
      leaderDisconnectedLabel.Color = Colors.White;
      leaderDisconnectedLabel.Alignment = TextAnchor.MiddleCenter;
      leaderDisconnectedLabel.Text = I18n.Training.Get("groupRideLeaderDisconnectedDialogTitle");
    }

    /// <summary>
    /// Shows the main rider's gap to the leader in seconds (positive when behind) and the power
    /// saved by drafting in percent.
    /// </summary>
    public abstract void UpdateMainRider(double gapSeconds, double savings);

    public void ShowLeaderDisconnectedOverlay(bool show)
    {
      leaderDisconnectedOverlay.Active = show;
    }

    protected override void LayoutChildren()
    {
      base.LayoutChildren();

      leaderDisconnectedOverlay.Size = Size;
      leaderDisconnectedOverlay.Layout(0, 0, 0, 0);
      leaderDisconnectedLabel.Size = Size;
      leaderDisconnectedLabel.Layout(0, 0, 0, 0);
    }
  }
}
