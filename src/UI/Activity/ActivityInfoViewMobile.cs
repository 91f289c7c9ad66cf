/*
 * Extends the activity card with an upload-status row and is 85 units taller than the desktop
 * variant. Initialize builds the base card, then the status widgets, then puts the view into the
 * Importing state. SetImportState swaps the icon, texts, button handler and spinner for each state
 * and lays the view out again. The LayoutChildren override places the status row after the base
 * layout has run.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using Sydenor.UI.Common;
using Sydenor.Backend.Activity;

namespace Sydenor.UI.Activity
{    
	public class ActivityInfoViewMobile : ActivityInfoViewBase
	{
		UILabel importStateInfoTextLabel = null;
		UILabel importStateLabel = null;
		UIButton actionButton = null;
        UIView importStateImageBackground = null;
		UIImage importStateImage = null;
		UIWaitingIndicatorView waitingIndicator = null;

        protected override int ViewHeight
        {
            get { return 476; }
        }

        protected override void Initialize()
		{
			base.Initialize();

			importStateInfoTextLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
			importStateInfoTextLabel.Color = Colors.Black;
			importStateInfoTextLabel.Size = new Vector2(262, 21);
			importStateInfoTextLabel.Alignment = TextAnchor.MiddleLeft;

			// Created hidden, with empty text and no handler; SetImportState supplies the text and
			// listener for each state.
			actionButton = ButtonFactory.CreateBlack(transform, string.Empty, null, ButtonSize.Plain, ButtonStyle.Plain);
			actionButton.Hidden = true;

            importStateImageBackground = UIRect.Create<UIView>(transform, null);
            importStateImageBackground.Size = new Vector2(44, 44);
            importStateImageBackground.BackgroundColor = Colors.White;
            importStateImageBackground.SetCornerRadius(22);
            
			importStateImage = UIRect.Create<UIImage>(importStateImageBackground.transform, null);

			importStateLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
			importStateLabel.Color = Colors.Black;
			importStateLabel.Size = new Vector2(180, importStateImageBackground.Height);
			importStateLabel.Alignment = TextAnchor.MiddleLeft;

			// Importing shows this spinner over the status disc, and every other handled state
			// hides it.
			waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform, null);
			waitingIndicator.SetTarget(importStateImageBackground);

			// Starts in Importing with no id and no callbacks. This call must follow
			// base.Initialize and the widgets above, because it writes to them and runs
			// LayoutChildren, which also touches the base card's widgets.
			SetImportState(ActivityImportState.Importing, string.Empty, null, null);
		}
       
		
		/// <summary>
		/// Each handled state clears the button's listeners before adding its own, so repeated
		/// calls never stack handlers. The callbacks are null-checked at click time, so null is
		/// allowed. A state not listed in the switch changes only the image size and the layout.
		/// </summary>
		public void SetImportState(ActivityImportState importState, string activityId, Action<string> showTrainingDiaryAction, Action reUploadAction)
        {
            switch (importState)
            {
                // Importing hides the button and clears the icon left by any previous state.
                case ActivityImportState.Importing :

					actionButton.Hidden = true;
					actionButton.OnClick.RemoveAllListeners();
					importStateImage.Sprite = null;

					importStateInfoTextLabel.Text = I18n.Other.Get("activityDetailUploadingInfoLabel");
                    importStateLabel.Text = I18n.Other.Get("activityDetailUploadingStateLabel");

					waitingIndicator.Show(null);

                    break;

                case ActivityImportState.Error:

					importStateImage.Sprite = Resources.Load<Sprite>("Images/Icons/status-error");
					importStateImage.Color = Colors.Orange;

					importStateInfoTextLabel.Text = I18n.Other.Get("activityDetailErrorInfoLabel");
					importStateLabel.Text = I18n.Other.Get("activityDetailErrorStateLabel");

					actionButton.Hidden = false;
					actionButton.Label.Text = I18n.Other.Get("activityUploadAgain");
					// The button label is recentred before SetPreferredWidth sizes the button to
					// its new text.
					actionButton.Label.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
					actionButton.SetPreferredWidth();
					actionButton.OnClick.RemoveAllListeners();
					actionButton.OnClick.AddListener(() => { if (reUploadAction != null) reUploadAction(); });

					waitingIndicator.Hide();

                    break;

                // Pending shows the activity as waiting to be uploaded. Its diary link passes an
                // empty string instead of the activity id.
                case ActivityImportState.Pending:
					
					importStateImage.Sprite = Resources.Load<Sprite>("Images/Icons/status-success");
					importStateImage.Color = Colors.Orange;

					importStateInfoTextLabel.Text = I18n.Other.Get("activityDetailPendingInfoLabel");
					importStateLabel.Text = I18n.Other.Get("activityDetailUploadingStateLabel");

					waitingIndicator.Hide();

					actionButton.Hidden = false;
					actionButton.Text = I18n.Other.Get("activityDetailTrainingDiaryButton");
                    actionButton.OnClick.RemoveAllListeners();
                    actionButton.OnClick.AddListener(() => { if (showTrainingDiaryAction != null) showTrainingDiaryAction(string.Empty); });
					actionButton.SetPreferredWidth();
                    break;

				case ActivityImportState.Success:

					importStateImage.Sprite = Resources.Load<Sprite>("Images/Icons/status-success");
					importStateImage.Color = Colors.Green;

					importStateInfoTextLabel.Text = I18n.Other.Get("activityDetailSuccessInfoLabel");
					importStateLabel.Text = I18n.Other.Get("activityDetailSuccessStateLabel");

					actionButton.Hidden = false;
					actionButton.Label.Text = I18n.Other.Get("activityDetailTrainingDiaryButton");
					actionButton.Label.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
					actionButton.SetPreferredWidth();
					actionButton.OnClick.RemoveAllListeners();
					// Captures the activityId from this call, and the diary callback receives it
					// when the button is clicked.
					actionButton.OnClick.AddListener(() => { 
						if (showTrainingDiaryAction != null) 
							showTrainingDiaryAction(activityId); 
					});

					waitingIndicator.Hide();

                    break;
            }

			// Runs after the switch, so the size always matches the sprite that was just chosen.
			importStateImage.Size = importStateImage.NativeSize / 2;

			LayoutChildren ();
        }
        
        /// <summary>
        /// Runs after the base layout, so the status row is placed on the finished card. The disc
        /// must be laid out before the label and info text, which read its edges.
        /// </summary>
        protected override void LayoutChildren()
		{
			base.LayoutChildren();
		
		    actionButton.Layout(1, 1, 1, 1, 0, 0, 20, 10);

		    importStateImageBackground.Layout(0, 1, 0, 1, 20, 0, 0, 10);
		    importStateImage.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
		    importStateLabel.CenterY = importStateImageBackground.CenterY;
		    // For example, if the disc's right edge is at 64, the state label starts at 79; the
		    // info text ends 10 units above the disc's top.
		    importStateLabel.Left = importStateImageBackground.Right + 15;
            
		    importStateInfoTextLabel.Left = importStateImageBackground.Left;
		    importStateInfoTextLabel.Bottom = importStateImageBackground.Top - 10;
		}      		
	}
}
