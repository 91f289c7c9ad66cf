/*
 * Wraps Unity IAP for a single monthly subscription product: the constructor registers the product
 * and starts store initialization, and the IStoreListener callbacks keep the controller and
 * platform extension once ready. Purchase and Restore each keep one pending callback, which also
 * serves as the in-progress flag and is cleared after it fires. A completed purchase is answered
 * with Pending, its receipt is saved encrypted, then bound to the user on the backend through a
 * store-specific API operation. Only a successful bind confirms the purchase, deletes the saved
 * receipt and refreshes the user; failures reach the caller as an IapSubscriptionResult error.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils.Security;
using UnityEngine;
using UnityEngine.Purchasing;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using fastJSON;
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using Sydenor.Backend.User.Subscription.Store;

namespace Sydenor.Backend.User.Subscription.Store
{
    public class IapSubscriptionManager : IStoreListener
    {
        /// <summary>
        /// Unity-side product id; the store-specific ids below are mapped to it in the constructor,
        /// and it is the id used for InitiatePurchase and for the product lookup.
        /// </summary>
        private const string ProductIdUnity = "eu.evrinia.sydenor.ios_subscription_monthly_v2";
        private const string ProductIdAppStore = "eu.evrinia.sydenor.ios_subscription_monthly_v2";
        private const string ProductIdPlayStore = "eu.evrinia.sydenor.android_subscription_monthly_v2";
        
        private static readonly NLogger log = SydenorLogger.GetLogger();
        
        private readonly IUserManager userManager;
        private readonly IapDao iapDao;

        /// <summary>
        /// Set in OnInitialized and left null until the store finishes initializing, or for good if
        /// initialization fails; Initialized is derived from it.
        /// </summary>
        private IStoreController storeController;
        /// <summary>
        /// Set in OnInitialized according to the build platform flags; Restore uses whichever is
        /// non-null, checking the Apple extension first.
        /// </summary>
        private IAppleExtensions appleExtensions;
        private IGooglePlayStoreExtensions playExtensions;

        /// <summary>
        /// Non-null while a purchase awaits its outcome; Purchasing reads it, and
        /// InvokePurchaseCallback clears it after its single invocation.
        /// </summary>
        private Action<IapSubscriptionResult> purchaseCallback;
        private Action<bool> restoreCallback;
        private readonly IBuildConfig buildConfig;

        /// <summary>
        /// Filled from the product metadata in OnInitialized, so it is null before initialization
        /// completes or when the product or its metadata is missing.
        /// </summary>
        public string LocalizedPriceString { get; private set; }

        public static bool IsCurrentPlatformSupported
        {
            get
            {
                var config = BuildConfig.GetInstance();
                // && binds tighter than ||: iOS and tvOS always qualify, but Android only when
                // IsLorvavoApp is false.
                return config.IsIOs || config.IsTvOs || config.IsAndroid && !config.IsLorvavoApp;
            }
        }

        /// <summary>
        /// On an unsupported platform this returns before any field is assigned, so later Purchase
        /// or Restore calls throw from CheckPlatformSupported. Otherwise a null manager throws, and
        /// a null config falls back to the IoC container.
        /// </summary>
        public IapSubscriptionManager(IUserManager manager, IBuildConfig config)
        {
            if(!IsCurrentPlatformSupported)
            {
                log.Info($"IAP not initialized, platform {Application.platform} not supported.");
                return;
            }

            log.Info("IAP initializing");
            userManager = manager ?? throw new ArgumentNullException(nameof(manager));
            buildConfig = config ?? IoC.Get<IBuildConfig>();
            
            iapDao = new IapDao();

            var module = StandardPurchasingModule.Instance();
            var builder = ConfigurationBuilder.Instance(module);

            // Registers one subscription whose ids differ per store, so the rest of the class
            // refers only to ProductIdUnity.
            builder.AddProduct(ProductIdUnity, ProductType.Subscription, new IDs
            {
                { ProductIdAppStore, AppleAppStore.Name },
                { ProductIdPlayStore, GooglePlay.Name }
            });

            // This handler only logs the disconnect; it changes no state and notifies no caller.
            builder.Configure<IGooglePlayConfiguration>().SetServiceDisconnectAtInitializeListener(() =>
                log.Error("Unable to connect to the Google Play Billing service. User may not have a Google account on their device."));

            // subscribe to the deferred purchase listener...
            builder.Configure<IGooglePlayConfiguration>().SetDeferredPurchaseListener(PurchaseDeferredListener);

            // Initialization is asynchronous: its outcome arrives later through OnInitialized or
            // OnInitializeFailed on this instance, and until then Purchase and Restore throw
            // PurchaseNotInitializedException.
            UnityPurchasing.Initialize(this, builder);
        }
        
        /// <summary>
        /// Validation runs before the callback is stored, so a rejected call leaves a running
        /// purchase's callback untouched; the outcome arrives later through ProcessPurchase and
        /// BindReceipt, OnPurchaseFailed or the deferred listener.
        /// </summary>
        public void Purchase(Action<IapSubscriptionResult> callback)
        {
            if(callback == null) throw new ArgumentNullException(nameof(callback));
            // A purchase is refused while a restore is running, and Restore is refused while a
            // purchase is running.
            CheckCanPurchaseOrRestore();
            purchaseCallback = callback;
            storeController.InitiatePurchase(ProductIdUnity);
        }
        
        /// <summary>
        /// The callback receives the store's restore success flag and is cleared after it fires,
        /// which ends the Restoring state.
        /// </summary>
        public void Restore(Action<bool> callback)
        {
            if(callback == null) throw new ArgumentNullException(nameof(callback));
            CheckCanPurchaseOrRestore();
            
            restoreCallback = callback;
            
            if (appleExtensions != null)
            {
                appleExtensions.RestoreTransactions(InvokeRestoreCallback);
            }
            else if (playExtensions != null)
            {
                playExtensions.RestoreTransactions(InvokeRestoreCallback);
            }
            else
            {
                throw new System.NotSupportedException("Platform not supported for restore");
            }
        }

        #region IStoreListener

        /// <summary>
        /// Storing the controller is what makes Initialized true; the extensions are picked by the
        /// injected build config's platform flags.
        /// </summary>
        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            log.Info("IAP initialized, version: " + StandardPurchasingModule.Instance().Version);

            storeController = controller;

            if (buildConfig.IsIOs || buildConfig.IsTvOs)
            {
                appleExtensions = extensions.GetExtension<IAppleExtensions>();
                log.Info($"Store: {AppleAppStore.Name}, extension type: {appleExtensions?.GetType().Name}");

                // Apple deferred purchases are routed to the same listener registered for Google
                // Play in the constructor, so both report CreateDeferred to the purchase callback.
                appleExtensions?.RegisterPurchaseDeferredListener(PurchaseDeferredListener);
            }

            if (buildConfig.IsAndroid)
            {
                playExtensions = extensions.GetExtension<IGooglePlayStoreExtensions>();
                log.Info($"Store: {GooglePlay.Name}, extension type: {playExtensions?.GetType().Name}");
            }

            // Null-conditional access keeps a missing product or missing metadata from throwing;
            // the price string then stays null.
            var product = storeController.products.WithID(ProductIdUnity);
            LocalizedPriceString = product?.metadata?.localizedPriceString;
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            log.Error($"IAP initialization failed: {error}");
        }

        /// <summary>
        /// Always returns Pending so the store keeps the transaction open; ConfirmPendingPurchase
        /// is called only in BindReceipt, after the backend has accepted it. An empty receipt is
        /// reported as PurchaseFailureReason.Unknown without being saved or bound.
        /// </summary>
        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
        {
            log.Info("Product purchased: " + e.purchasedProduct.definition.storeSpecificId);
            
            var receipt = GetReceipt(e);
            if (string.IsNullOrEmpty(receipt))
            {
                log.Error("Empty receipt from GetReceipt");
                var purchaseResult = IapSubscriptionResult.CreateError(PurchaseFailureReason.Unknown);
                InvokePurchaseCallback(purchaseResult);
            }
            else
            {
                // Saved before binding so that, if binding fails, GetReceipt can fall back to this
                // copy when a later purchase event carries no receipt.
                SaveReceipt(receipt);
                // Fire-and-forget: the discard drops the task, and BindReceipt catches its own
                // exceptions and reports them through the purchase callback.
                _ = BindReceipt(receipt, e.purchasedProduct);
            }

            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// Reports the store's reason unchanged; because the callback is cleared, a new Purchase is
        /// allowed afterwards.
        /// </summary>
        void IStoreListener.OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            log.Warn($"Purchase failed: {p}");
            var result = IapSubscriptionResult.CreateError(p);
            InvokePurchaseCallback(result);
        }
        #endregion
        
        /// <summary>
        /// Prefers the receipt from the current purchase event; when that is null or empty, it uses
        /// the receipt saved by an earlier ProcessPurchase, which is null if loading or decryption
        /// failed.
        /// </summary>
        private string GetReceipt(PurchaseEventArgs e)
        {
            var receipt = GetReceiptByPlatform(e);

            if (string.IsNullOrEmpty(receipt))
            {
                log.Warn("Empty receipt from GetReceiptByPlatform");
                receipt = LoadReceipt();
            }

            return receipt;
        }

        /// <summary>
        /// On iOS and tvOS the receipt comes from the Apple extension for this product, or null if
        /// the extension is missing; on other platforms it is the product's own receipt string.
        /// </summary>
        private string GetReceiptByPlatform(PurchaseEventArgs e)
        {
            if (buildConfig.IsIOs || buildConfig.IsTvOs)
            {
                return appleExtensions?.GetTransactionReceiptForProduct(e.purchasedProduct);
            }

            return e.purchasedProduct.receipt;
        }

        /// <summary>
        /// Android sends the inner purchase data extracted from Unity's receipt, while Apple
        /// platforms send the receipt string as is; the awaited operation returns the bound user
        /// id.
        /// </summary>
        private async Task BindReceipt(string receipt, Product product)
        {
            try
            {
                
                int userId;
                if (buildConfig.IsAndroid)
                {
                    var playReceipt = GetAndroidReceiptForBind(receipt);
                    userId = await new ApiOperationBindPlayStoreSubscription(playReceipt).SendAsync(true);
                }
                else if (buildConfig.IsIOs || buildConfig.IsTvOs)
                {
                    userId = await new ApiOperationBindAppStoreSubscription(receipt).SendAsync(true);
                }
                else
                {
                    throw new System.NotSupportedException("Platform not supported for purchase");
                }

                log.Info($"IAP subscription bound for user: {userId}");

                // The order matters: the purchase is confirmed with the store and the saved
                // receipt deleted only after the backend bind succeeded, so a failed bind leaves
                // both the pending transaction and the saved receipt in place.
                storeController.ConfirmPendingPurchase(product);
                DeleteReceipt();
                userManager.RefreshUser();
                InvokePurchaseCallback(IapSubscriptionResult.CreateSuccess(userId));
            }
            catch (ApiErrorException e)
            {
                log.Warn(e, $"{nameof(BindReceipt)} failed with: {e.Message}");
                // The API error code is cast directly to BindingFailureReason, so numeric codes
                // must line up with that enum; a code without a named member still yields a
                // result, but GetErrorMessage returns null for it.
                InvokePurchaseCallback(IapSubscriptionResult.CreateError((BindingFailureReason) e.Error.Code));
            }
            catch (Exception e)
            {
                log.Warn(e, $"{nameof(BindReceipt)} failed with: {e.Message}");
                // Any other failure, including receipt parsing errors from
                // GetAndroidReceiptForBind and the unsupported-platform throw above, is reported
                // as Unspecified.
                InvokePurchaseCallback(IapSubscriptionResult.CreateError(BindingFailureReason.Unspecified));
            }
        }

        /// <summary>
        /// Used for both Google Play and Apple deferred purchases; it clears purchaseCallback like
        /// any other result, so Purchasing becomes false while the store purchase is still
        /// outstanding.
        /// </summary>
        private void PurchaseDeferredListener(Product product)
        {
            InvokePurchaseCallback(IapSubscriptionResult.CreateDeferred());
        }
        
        /// <summary>
        /// Clearing after invoking keeps each callback single-use and ends the Purchasing state;
        /// when nothing is waiting, the result is dropped.
        /// </summary>
        private void InvokePurchaseCallback(IapSubscriptionResult result)
        {
            purchaseCallback?.Invoke(result);
            purchaseCallback = null;
        }

        private void InvokeRestoreCallback(bool result)
        {
            restoreCallback?.Invoke(result);
            restoreCallback = null;
        }

        #region DAO

        /// <summary>
        /// Decrypts the stored value with SimpleCryptor; any exception is logged and turned into
        /// null, so GetReceipt simply has no fallback.
        /// </summary>
        private string LoadReceipt()
        {
            try
            {
                return SimpleCryptor.DecryptAscii(iapDao.LoadReceipt());
            }
            catch (Exception e)
            {
                log.Warn(e, $"{nameof(LoadReceipt)} failed with: {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// Failures are logged and swallowed, so binding still proceeds without a persisted copy.
        /// </summary>
        private void SaveReceipt(string receipt)
        {
            try
            {
                var encryptedReceipt = SimpleCryptor.EncryptAscii(receipt);
                iapDao.SaveReceipt(encryptedReceipt);
            }
            catch (Exception e)
            {
                log.Warn(e, $"{nameof(SaveReceipt)} failed with: {e.Message}");
            }
        }

        /// <summary>
        /// A failed delete is only logged, so the old receipt can still be used as GetReceipt's
        /// fallback.
        /// </summary>
        private void DeleteReceipt()
        {
            try
            {
                iapDao.DeleteReceipt();
            }
            catch (Exception e)
            {
                log.Warn(e, $"{nameof(DeleteReceipt)} failed with: {e.Message}");
            }
        }

        #endregion

        /// <summary>
        /// Unwraps two JSON layers: the outer receipt's Payload value is itself a JSON string, and
        /// that object's json field is returned. For example, an outer object whose Payload is the
        /// string {"json":"P"} yields P. A non-object at either level makes the cast throw.
        /// </summary>
        public static string GetAndroidReceiptForBind(string receipt)
        {
            var receiptDict = (IDictionary<string, object>)JSON.Parse(receipt);
            var opaque = JsonConvertor.GetString(receiptDict, "Payload", null);
            var opaqueDict = (IDictionary<string, object>)JSON.Parse(opaque);
            var json = JsonConvertor.GetString(opaqueDict, "json", null);
            return json;
        }

        /// <summary>
        /// The order decides which exception a caller sees when several apply: platform support
        /// first, then initialization, then a running purchase, then a running restore.
        /// </summary>
        private void CheckCanPurchaseOrRestore()
        {
            CheckPlatformSupported();
            CheckInitialized();
            CheckPurchasingInProgress();
            CheckRestoringInProgress();
        }

        private static void CheckPlatformSupported()
        {
            if (!IsCurrentPlatformSupported)
            {
                throw new PlatformNotSupportedException(I18n.Backend.Get("iapNotAvailableOnPlatformErrorMessage", Application.platform));
            }
        }

        private void CheckInitialized()
        {
            if (!Initialized)
            {
                throw new PurchaseNotInitializedException(I18n.Backend.Get("iapNotInitializedErrorMessage"));
            }
        }

        private void CheckPurchasingInProgress()
        {
            if (Purchasing)
            {
                throw new PurchaseInProgressException(I18n.Backend.Get("iapPurchaseAlreadyInProgressErrorMessage"));
            }
        }
        
        private void CheckRestoringInProgress()
        {
            if (Restoring)
            {
                throw new RestoreInProgressException(I18n.Backend.Get("iapRestoreAlreadyInProgressErrorMessage"));
            }
        }

        /// <summary>
        /// All three states are derived from nullable fields rather than stored flags, so assigning
        /// or clearing those fields is what changes them.
        /// </summary>
        private bool Initialized => storeController != null;
        private bool Purchasing => purchaseCallback != null;
        private bool Restoring => restoreCallback != null;

        /// <summary>
        /// Purchase failures are checked before binding failures, and the factory methods set only
        /// one of them. Success and deferred results, and enum values without a case, return null.
        /// </summary>
        public static string GetErrorMessage(IapSubscriptionResult result)
        {
            if (result.PurchaseFailureReason.HasValue)
            {
                switch (result.PurchaseFailureReason.Value)
                {
                    case PurchaseFailureReason.PurchasingUnavailable:
                        return I18n.Backend.Get("iapPurchaseFailureReasonPurchasingUnavailableErrorMessage");
                    case PurchaseFailureReason.ExistingPurchasePending:
                        return I18n.Backend.Get("iapPurchaseFailureExistingPurchasePendingUnavailableErrorMessage");
                    case PurchaseFailureReason.ProductUnavailable:
                        return I18n.Backend.Get("iapPurchaseFailureReasonProductUnavailableErrorMessage");
                    case PurchaseFailureReason.SignatureInvalid:
                        return I18n.Backend.Get("iapPurchaseFailureReasonSignatureInvalidErrorMessage");
                    case PurchaseFailureReason.UserCancelled:
                        return I18n.Backend.Get("iapPurchaseFailureReasonUserCancelledErrorMessage");
                    case PurchaseFailureReason.PaymentDeclined:
                        return I18n.Backend.Get("iapPurchaseFailureReasonPaymentDeclinedErrorMessage");
                    case PurchaseFailureReason.DuplicateTransaction:
                        return I18n.Backend.Get("iapPurchaseFailureReasonDuplicateTransactionErrorMessage");
                    case PurchaseFailureReason.Unknown:
                        return I18n.Backend.Get("iapPurchaseFailureReasonUnknownErrorMessage");
                }
            }

            if (result.BindingFailureReason.HasValue)
            {
                switch (result.BindingFailureReason.Value)
                {
                    case BindingFailureReason.Unspecified:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonUnspecifiedErrorMessage");
                    case BindingFailureReason.SubscriptionExpired:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonSubscriptionExpiredErrorMessage");
                    case BindingFailureReason.ReceiptIsEmpty:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonReceiptIsEmptyErrorMessage");
                    case BindingFailureReason.DeviceIgnored:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonDeviceIgnoredErrorMessage");
                    case BindingFailureReason.UserHasSubscription:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonUserHasSubscriptionErrorMessage");
                    case BindingFailureReason.SubscriptionVerificationFailed:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonSubscriptionVerificationFailedErrorMessage");
                    case BindingFailureReason.SubscriptionVerificationFailed2:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonSubscriptionVerificationFailed2ErrorMessage");
                }
            }
            
            return null;
        }
    }
}
