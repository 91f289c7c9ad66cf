/*
 * Draws one row of the activities list: date and time, name, upload state, an upload-again button,
 * a delete button, and a round spinner for uploads in progress. Initialize builds every child
 * once. SetImportState decides which children are visible for a given state, and LayoutChildren
 * lines the columns up left to right with Spacing between them. Because the list recycles rows,
 * the controller calls the setters again on every bind.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Menu.Activity {
  public class ActivityView : UIListViewItem {
    /// <summary>
    /// Height reported to the list view for every row.
    /// </summary>
    public const int ViewHeight = 80;
    /// <summary>
    /// Gap between columns; it is also used as the label height.
    /// </summary>
    private const float Spacing = 20f;

    public UIButton UploadAgainButton { get; private set; }

    public UIButton DeleteButton { get; private set; }

    private UILabel dateLabel;
    private UILabel timeLabel;
    private UILabel nameLabel;
    private UILabel importStateLabel;

    private UIView progressBackground;
    private UIWaitingIndicatorView waitingIndicator;


    protected override void Initialize() {
      base.Initialize();

      dateLabel = LabelFactory.Create(transform, 16, Fonts.DriveMonoExtraBold);
      dateLabel.Color = Colors.White;
      dateLabel.Alignment = TextAnchor.MiddleLeft;
      dateLabel.Size = new Vector2(105f, Spacing);

      timeLabel = LabelFactory.Create(transform, 16, Fonts.DriveMonoExtraBold);
      timeLabel.Color = Colors.White;
      timeLabel.Alignment = TextAnchor.MiddleLeft;
      timeLabel.Size = new Vector2(105f, Spacing);

      nameLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
      nameLabel.Color = Colors.White;
      nameLabel.Alignment = TextAnchor.MiddleLeft;
      nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
      nameLabel.Size = new Vector2(250f, Spacing);

      importStateLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
      importStateLabel.Size = new Vector2(143f, Spacing);
      importStateLabel.Alignment = TextAnchor.MiddleCenter;

      UploadAgainButton = ButtonFactory.CreateBlue(transform, I18n.Other.Get("activityUploadAgain"), null, ButtonSize.Plain, ButtonStyle.Plain);
      DeleteButton = ButtonFactory.CreateOrange(transform, I18n.General.Get("deleteButton"), null, ButtonSize.Plain, ButtonStyle.Plain);

      progressBackground = UIRect.Create<UIView>(transform);
      progressBackground.Size = new Vector2(44f, 44f);
      progressBackground.BackgroundColor = Colors.White;
      progressBackground.SetCornerRadius(22f);

      // The indicator is started once here and attached to progressBackground. After this,
      // SetImportState switches only the background's Hidden flag.
      waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
      waitingIndicator.SetTarget(progressBackground);
      waitingIndicator.Show(null);

      progressBackground.Hidden = true;
    }

    public void SetName(string name) {
      nameLabel.Text = name;
    }

    public void SetDate(DateTime date) {
      dateLabel.Text = date.ToShortDateString();
      timeLabel.Text = date.ToLongTimeString();
    }

    /// <summary>
    /// None and Error share the error text and are the only states that show the two buttons; only
    /// Sending shows the spinner background. A value outside the three cases keeps the label text
    /// and colour from the previous bind but still hides the buttons.
    /// </summary>
    public void SetImportState(ActivitySendState importState) {
      switch(importState) {
        case ActivitySendState.Sending:
          importStateLabel.Text = I18n.Other.Get("activityDetailUploadingStateLabel");
          importStateLabel.Color = Colors.Blue;
          break;
        case ActivitySendState.Success:
          importStateLabel.Text = I18n.Other.Get("activityDetailSuccessStateLabel");
          importStateLabel.Color = Colors.Green;
          break;
        case ActivitySendState.None:
        case ActivitySendState.Error:
          importStateLabel.Text = I18n.Other.Get("activityDetailErrorStateLabel");
          importStateLabel.Color = Colors.Orange;
          break;
      }

      var showNavigation = (
        importState == ActivitySendState.Error ||
        importState == ActivitySendState.None
      );

      UploadAgainButton.Hidden = DeleteButton.Hidden = !showNavigation;
      UploadAgainButton.Interactable = showNavigation;
      
      progressBackground.Hidden = importState != ActivitySendState.Sending;
    }

    /// <summary>
    /// Each column's horizontal offset is the sum of the widths and gaps before it. With date 105,
    /// name 250 and state 143, the name sits at 20+105+20 = 145, the state at 145+250+20 = 415, and
    /// the upload button at 415+143+20 = 578. The delete button follows after the upload button's
    /// own width plus 20.
    /// </summary>
    protected override void LayoutChildren() {
      base.LayoutChildren();

      // Date and time share the first column at the same offset; the 30 in different argument
      // slots stacks them vertically.
      dateLabel.Layout(0f, 0.5f, 0f, 0.5f, Spacing, 0f, 0f, 30f);
      timeLabel.Layout(0f, 0.5f, 0f, 0.5f, Spacing, 30f, 0f, 0f);
      nameLabel.Layout(0f, 0.5f, 0f, 0.5f, Spacing + dateLabel.Width + Spacing, 0f, 0, 0f);
      importStateLabel.Layout(0f, 0.5f, 0f, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width + Spacing, 0f, 0, 0f);
      UploadAgainButton.Layout(0f, 0.5f, 0f, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width + Spacing + importStateLabel.Width + Spacing, 0f, 0, 0f);
      DeleteButton.Layout(0f, 0.5f, 0f, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width + Spacing + importStateLabel.Width + Spacing + UploadAgainButton.Width + Spacing, 0f, 0, 0f);
      // Offset 20+105+20+250 = 395 puts the spinner at the end of the name column, next to the
      // state label.
      progressBackground.Layout(0f, 0.5f, 0f, 0.5f, Spacing + dateLabel.Width + Spacing + nameLabel.Width, 0f, 0, 0f);
    }
  }
}
