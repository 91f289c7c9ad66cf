/*
 * Manages a dashboard subscription button: it decides whether the button is shown, sets its text
 * and click handler from the selected sport profile, and on click opens a checkout web page, a
 * store purchase dialog or a running help link. Services are resolved in Awake, so SetSubscription
 * and every button action rely on Awake having run. Purchase and restore report progress through
 * ProgressBar, which swaps the button to a loading text and forwards the label to
 * ProgressBarAction, with null marking the end. Each dialog this controller opens is kept in a
 * field until hidden, so UpdateDialogNavigation can forward navigation to it, and DialogAction
 * fires on every show and hide.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Dashboard;
using PeldaRia.Configurations;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.FlashMessage;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Subscription
{
    public class SubscriptionController : UIBehaviourWithLog
    {
        #region Public properties

        /// <summary>
        /// Both this and SubscriptionButton must be assigned before SetSubscription; if either is
        /// null it logs an error and does nothing.
        /// </summary>
        public UIDialogsView DialogsView { get; set; }
        public UIButton SubscriptionButton { get; set; }

        /// <summary>
        /// Receives a label while a purchase or restore is running and null once it has finished or
        /// failed.
        /// </summary>
        public Action<string> ProgressBarAction;
        /// <summary>
        /// Invoked after this controller shows or hides any dialog, so the host can react to the
        /// change.
        /// </summary>
        public Action DialogAction;

        /// <summary>
        /// Only shown when subscription checks are enabled and the build is not the Lorvavo app;
        /// cycling users who already have a subscription lose the button, while running users
        /// always keep it.
        /// </summary>
        public bool IsSubscriptionAllowed => AppConfig.CheckSubscription && !this.buildConfig.IsLorvavoApp
            && (SportProfile != SportProfile.Cycling || !UserSubscriptionHelper.HasSubscription(SubscriptionData));

        /// <summary>
        /// Read anew on each access from the user manager's current user, so it reflects purchases
        /// made since the last call.
        /// </summary>
        private UserSubscriptionData SubscriptionData => this.userManager.GetUser().Subscription;

        /// <summary>
        /// Falls back to Cycling only when userManager is null, as happens before Awake has run.
        /// </summary>
        private SportProfile SportProfile => this.userManager?.GetSettings().SelectedSportProfile ?? SportProfile.Cycling;

        #endregion

        #region Private fields

        /// <summary>
        /// When this is null, a cycling click opens the web checkout instead of the store dialog.
        /// </summary>
        private IapSubscriptionManager subscriptionManager;
        private SydenorComUrlProvider urlProvider;
        private IUserManager userManager;
        private IBuildConfig buildConfig;

        private SubscriptionDialogNew subscriptionDialogNew;
        private BaseDialog moreInfoDialog;

        #endregion

        #region Unity lifecycle

        protected override void Awake()
        {
            base.Awake();
            this.subscriptionManager = IoC.Get<IapSubscriptionManager>();
            this.urlProvider = IoC.Get<SydenorComUrlProvider>();
            this.userManager = IoC.Get<IUserManager>();
            this.buildConfig = IoC.Get<IBuildConfig>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Safe to call repeatedly: it re-evaluates visibility, resets the text and replaces the
        /// click handler each time.
        /// </summary>
        public void SetSubscription()
        {
            if (this.SubscriptionButton == null || DialogsView == null)
            {
                this.log.Error($"{nameof(this.SubscriptionButton)} or {nameof(this.DialogsView)} is null");
                return;
            }

            this.SubscriptionButton.Active = IsSubscriptionAllowed;
            if (!IsSubscriptionAllowed)
            {
                return;
            }

            // Resets the label to the profile text, clearing a loading text left by an earlier
            // operation.
            this.Waiting(false);
            this.SubscriptionButton.NeedsLayoutChildren = true;

            var buttonAction = GetButtonAction();
            if (buttonAction == null)
            {
                return;
            }

            // Old listeners are removed first so repeated calls do not stack several handlers on
            // one click.
            this.SubscriptionButton.OnClick.RemoveAllListeners();
            this.SubscriptionButton.OnClick.AddListener(() => buttonAction?.Invoke());
        }

        /// <summary>
        /// Returns true when one of this controller's dialogs is open; the subscription dialog
        /// takes priority over the info dialog.
        /// </summary>
        public bool UpdateDialogNavigation(UINavigation navigation)
        {
            if (subscriptionDialogNew != null)
            {
                subscriptionDialogNew.UpdateNavigation(navigation);
                return true;
            }

            if (moreInfoDialog != null)
            {
                moreInfoDialog.UpdateNavigation(navigation);
                return true;
            }
            
            return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Profiles other than Cycling and Running throw ArgumentOutOfRangeException, which then
        /// propagates out of SetSubscription.
        /// </summary>
        private Action GetButtonAction()
        {            
            return SportProfile switch
            {
                SportProfile.Cycling => BuyActionByPlatform,
                SportProfile.Running => () => this.NavigateUrlOrShowDialog("https://help.example/running"),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private void BuyActionByPlatform()
        {
            if (this.subscriptionManager == null)
            {
                this.ShowSubscriptionWebPage();
                return;
            }

            this.ShowSubscriptionDialog();
        }

        /// <summary>
        /// Keeps the button in its loading state until a URL has been opened; if the authenticated
        /// URL cannot be obtained, the public checkout URL is opened instead.
        /// </summary>
        private async void ShowSubscriptionWebPage()
        {
            this.Waiting(true);

            try
            {
                var url = await this.urlProvider.GetAuthenticatedUrl(SydenorComAuthenticatedUrl.SubscriptionCheckout);
                UIUtils.OpenUrl(url);
            }
            catch (Exception)
            {
                var url = this.urlProvider.GetPublicUrl(SydenorComPublicUrl.SubscriptionCheckout);
                UIUtils.OpenUrl(url);
            }

            this.Waiting(false);
        }

        private void ShowDialog()
        {
            this.DialogsView.ShowDialog(subscriptionDialogNew);
            this.DialogAction?.Invoke();
        }

        private void HideDialog()
        {
            this.DialogsView.HideDialog(subscriptionDialogNew);
            // Clearing the field stops UpdateDialogNavigation from routing to a hidden dialog.
            this.subscriptionDialogNew = null;
            this.DialogAction?.Invoke();
        }

        /// <summary>
        /// A new dialog is built on every click; purchase and restore start the store operation and
        /// close the dialog at once, leaving progress to be shown on the button.
        /// </summary>
        private void ShowSubscriptionDialog()
        {
            this.subscriptionDialogNew = UIRect.Create<SubscriptionDialogNew>();
            this.subscriptionDialogNew.CloseAction = _ => this.HideDialog();
            this.subscriptionDialogNew.PurchaseAction = _ =>
            {
                this.PurchaseSubscription();
                this.HideDialog();
            };

            // The restore option is offered only on iOS and tvOS builds.
            if (this.buildConfig.IsIOs || this.buildConfig.IsTvOs)
            {
                this.subscriptionDialogNew.ShowRestoreButton();
                this.subscriptionDialogNew.RestoreAction = _ =>
                {
                    this.RestoreSubscription();
                    this.HideDialog();
                };
            }

            // Mobile builds open the legal pages directly, while tvOS shows a flash message
            // containing the address; on other builds these actions are left unset.
            if (this.buildConfig.IsIOs || this.buildConfig.IsAndroid)
            {
                this.subscriptionDialogNew.TermsOfUseAction = _ => UIUtils.OpenUrl("https://legal.example/terms-of-use");
                this.subscriptionDialogNew.PrivacyPolicyAction = _ => UIUtils.OpenUrl("https://legal.example/privacy-policy");
            }
            else if (AppConfig.TvOsOrEditorTvOs)
            {
                this.subscriptionDialogNew.TermsOfUseAction = _ => FlashMessageFactory.Create(I18n.Dashboard.Get("subscriptionTermOfUseText", "https://legal.example/terms-of-use")).Show();
                this.subscriptionDialogNew.PrivacyPolicyAction = _ => FlashMessageFactory.Create(I18n.Dashboard.Get("subscriptionPrivacyPolicyText", "https://legal.example/privacy-policy")).Show();
            }

            this.ShowDialog();
        }

        /// <summary>
        /// A non-null label turns the loading state on; null turns it off and restores the normal
        /// text.
        /// </summary>
        private void ProgressBar(string label)
        {
            this.Waiting(label != null);
            this.ProgressBarAction?.Invoke(label);
        }

        /// <summary>
        /// The button width is recomputed in both cases, because the loading and profile texts
        /// differ in length.
        /// </summary>
        private void Waiting(bool start)
        {
            if (start)
            {
                this.SubscriptionButton.Text = I18n.General.Get("loading");
            }
            else if (this.GetButtonText() != null)
            {
                this.SubscriptionButton.Text = this.GetButtonText();
            }

            this.SubscriptionButton.SetPreferredWidth();
        }

        private string GetButtonText()
        {            
            return SportProfile switch
            {
                SportProfile.Cycling => I18n.Dashboard.Get("subscriptionButtonUpgradeText"),
                SportProfile.Running => I18n.Dashboard.Get("subscriptionButtonFreeRunningBetaText"),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Exceptions thrown while starting the restore are caught here, whereas the outcome is
        /// handled in the callback; both paths end with ProgressBar(null).
        /// </summary>
        private void RestoreSubscription()
        {
            try
            {
                this.ProgressBar(I18n.Dashboard.Get("restorePurchaseLabel"));

                this.log.Info("Initiating product restore");

                this.subscriptionManager.Restore(result =>
                {
                    this.log.Info($"Restore completed: {result}");

                    if (!result)
                    {
                        FlashMessageFactory.CreateError(I18n.Dashboard.Get("restorePurchaseFailedErrorMessage")).Show();
                    }

                    this.ProgressBar(null);
                });
            }
            catch (Exception e)
            {
                this.log.Error(e, "Restoring subscription failed: " + e.Message);
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("restorePurchaseFailedDetailErrorMessage", e.Message)).Show();
                this.ProgressBar(null);
            }
        }

        /// <summary>
        /// The callback handles four outcomes: success (with a warning if the subscription belongs
        /// to another user id), deferred (an info message), cancelled (no message) and any other
        /// failure (an error message). Progress is ended in every case.
        /// </summary>
        private void PurchaseSubscription()
        {
            try
            {
                this.ProgressBar(I18n.Dashboard.Get("subscriptionPurchaseProgressLabel"));

                this.subscriptionManager.Purchase(result =>
                {
                    if (result.Success)
                    {
                        // Show a warning in case the subscription is bound to other user's account
                        if (result.SubscribedUserId != userManager.GetUser().Id)
                        {
                            FlashMessageFactory.CreateWarning(
                                I18n.Dashboard.Get("storeSubscriptionBoundToOtherUserWarningMessage")).Show();
                        }
                    }
                    else if (result.PurchaseDeferred)
                    {
                        FlashMessageFactory.Create(I18n.Dashboard.Get("subscriptionDeferredPurchaseMessage")).Show();
                    }
                    else if (!result.Cancelled)
                    {
                        var error = IapSubscriptionManager.GetErrorMessage(result);
                        FlashMessageFactory.CreateError(I18n.Dashboard.Get("subscriptionPurchaseFailedErrorMessage", error)).Show();
                    }

                    this.ProgressBar(null);
                });
            }
            catch (Exception e)
            {
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("subscriptionPurchaseFailedErrorMessage", e.Message)).Show();
                this.ProgressBar(null);
            }
        }

        /// <summary>
        /// Where an external browser cannot be used, a dialog shows the quoted URL instead; its OK
        /// action hides it, clears the field and fires DialogAction.
        /// </summary>
        private void NavigateUrlOrShowDialog(string url)
        {
            if (AppConfig.CanUseExternalBrowser)
            {
                UIUtils.OpenUrl(url);
            }
            else
            {
                this.moreInfoDialog = DialogFactory.Create(I18n.Settings.Get("generalMoreInfoDialogTitle"),
                    I18n.Settings.Get("devicesMoreInfoVisitWebDialogText", "\"" + url + "\""));
                this.moreInfoDialog.AddAction(new DialogAction(I18n.General.Get("okButton"), DialogActionStyle.Default, () =>
                {
                    this.DialogsView.HideDialog(this.moreInfoDialog);
                    this.moreInfoDialog = null;
                    this.DialogAction?.Invoke();
                }));

                this.moreInfoDialog.SetPreferredSize();
                this.DialogsView.ShowDialog(this.moreInfoDialog);
                this.DialogAction?.Invoke();
            }
        }

        #endregion
    }
}
