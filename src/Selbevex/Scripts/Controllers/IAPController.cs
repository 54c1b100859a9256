/*
 * Runs in-app purchasing for the game: Awake registers the products with Unity Purchasing, and the
 * store answers through the IStoreListener callbacks. Each purchase the store reports to
 * ProcessPurchase goes onto a queue. A coroutine started on initialization takes one entry at a
 * time and posts its receipt to the validation server. On success it updates the player's VIP or
 * ads state, confirms the pending purchase and raises the success event. User-started purchases
 * are returned as Pending, so the store holds them until that confirmation; restored or replayed
 * ones are completed at once but still validated. Failures at any stage end in OnPurchaseFailed,
 * which raises PurchaseItemFailed and shows the failure overlay only for user-started purchases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using LibServerClient.Extensions;
using Dranolio.PanLog;
using Selbevex.Scripts.DTO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using Views;

namespace Selbevex.Scripts.Controllers
{
    public class IAPController : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Filled from the store controller in OnInitialized; BuyItem and GetUnityProduct search
        /// it, so it is null until the store has initialized.
        /// </summary>
        [HideInInspector] public Product[] UnityProductsList;

        [HideInInspector] public string LastTransactionId;

        [HideInInspector] public bool WaitForSubscriptionPaymentResult;

        /// <summary>
        /// BuyItem passes this value to OnPurchaseFailed when initialization has failed.
        /// </summary>
        [HideInInspector] public PurchaseFailureReason PurchaseFailureReason;

        /// <summary>
        /// Set by OnInitializeFailed and cleared by OnInitialized; BuyItem checks it to fail a
        /// purchase at once.
        /// </summary>
        [HideInInspector] public bool InitializationFailed;

        [HideInInspector] public InitializationFailureReason InitializationFailureReason;

        /// <summary>
        /// Set only when a store purchase actually starts, and cleared by ProcessPurchase or either
        /// failure handler; BuyItem refuses a second purchase while it is true.
        /// </summary>
        [HideInInspector] public bool IsPurchasing;

        public static readonly ObscuredString ReceiptPrefKey = "Receipt";

        public static readonly ObscuredString SubscriptionEndDatePrefKey = "SubsEndDate";

        /// <summary>
        /// Static, so the store connection is shared by every instance; IsInitialized and the early
        /// return in Awake depend on both of these being set.
        /// </summary>
        private static IStoreController _mStoreController;

        private static IExtensionProvider _mStoreExtensionProvider;

        /// <summary>
        /// Purchases reported by the store that still await server validation. It is created in
        /// OnInitialized, so it is null before initialization.
        /// </summary>
        private Queue<LocalProduct> _waitingPurchaseProductsQueue;

        /// <summary>
        /// Snapshot of one purchase as ProcessPurchase received it, kept until the server has
        /// validated it.
        /// </summary>
        [Serializable]
        private class LocalProduct
        {
            public ProductDefinition Definition;

            public ProductMetadata Metadata;

            public string Receipt;

            public string TransactionId;

            /// <summary>
            /// 1 when the purchase was started through BuyItem, otherwise 0.
            /// </summary>
            public int IsNewPayment;

            public InAppProduct InAppProduct;

            public Product PurchaseProduct;
        }

        /// <summary>
        /// The entry being validated. Handlers read it after the web request returns, and it stays
        /// set afterwards, so the failure handlers prefer it over _tempInappProduct.
        /// </summary>
        private LocalProduct _currentProduct;

        /// <summary>
        /// Product chosen by the last BuyItem call; the failure handlers use it when no queued
        /// purchase has been taken for validation yet.
        /// </summary>
        private InAppProduct _tempInappProduct;

        private string _productId;

        /// <summary>
        /// True while one queued purchase is being validated; the queue loop waits while it is set,
        /// so only one validation runs at a time.
        /// </summary>
        private bool _isInProgress;

        /// <summary>
        /// True from BuyItem until the purchase succeeds or fails. It decides whether
        /// ProcessPurchase keeps the purchase pending and whether overlays are shown, and it is
        /// passed to the purchase events.
        /// </summary>
        private bool _userInitiated;

        private bool _isRestorePurchaseInProgress;

        private bool _isRestorationSuccess;

        /// <summary>
        /// Base address of the validation server; the two endpoint paths below are appended to it.
        /// </summary>
        [SerializeField] private string _validationServerAddress = "http://203.0.113.10:8080";

        private string _productValidationUrl => _validationServerAddress + "/validateProduct";

        private string _subscriptionValidationUrl => _validationServerAddress + "/validateSubscription";

        private readonly PanLog _log = new(typeof(IAPController).Name);
        public bool IsInitialized => _mStoreController != null && _mStoreExtensionProvider != null;

        public static event Action<InAppProductId> PurchaseItemStarted;

        /// <summary>
        /// The bool is true when the purchase was started by the user through BuyItem rather than
        /// restored or replayed by the store.
        /// </summary>
        public static event Action<ProductMetadata, InAppProduct, bool> PurchaseItemSuccessful;

        public static event Action<InAppProduct, PurchaseFailureReason, bool> PurchaseItemFailed;

        /// <summary>
        /// Raised after a subscription receipt has been validated and VIP state set.
        /// </summary>
        public static event Action<ProductMetadata, bool> SubscriptionStarted;

        public static event Action ValidationFinished;

        public static event Action StoreProductsListReceived;

        public static event Action<InitializationFailureReason> StoreProductsListReceiveFailed;

        /// <summary>
        /// Skips setup when the static store controller is already set; otherwise it registers the
        /// products and starts initialization, which reports back through OnInitialized or
        /// OnInitializeFailed.
        /// </summary>
        private void Awake()
        {
            if (IsInitialized)
            {
                _log.Info("Already initialized");
                return;
            }

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Only these three ids are registered, so sub_monthly and noads_new never appear in
            // UnityProductsList and BuyItem rejects them.
            builder.AddProduct(InAppProductId.sub_yearly.ToString(), ProductType.Subscription);
            builder.AddProduct(InAppProductId.sub_monthly_new.ToString(), ProductType.Subscription);
            builder.AddProduct(InAppProductId.noads.ToString(), ProductType.NonConsumable);
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Resets the purchase flags and creates the queue before the validation loop starts,
        /// because that loop reads the queue on every pass.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            InitializationFailed = false;
            _isInProgress = false;
            IsPurchasing = false;
            _waitingPurchaseProductsQueue = new Queue<LocalProduct>();

            _log.Info("OnInitialized: PASS");
            _mStoreController = controller;
            UnityProductsList = _mStoreController.products.all;


            foreach (var product in UnityProductsList)
            {
                _log.Info("Initialized Product ID: " + product.definition.id);
            }

            _mStoreExtensionProvider = extensions;

            // The validation loop runs for the rest of the session; purchases the store replays at
            // startup are validated once it is running.
            CoroutineController.Instance.StartChildCoroutine(ValidateWaitingPaymentsQueue());

            StoreProductsListReceived?.Invoke();
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            _log.Info("Billing failed to initialize!");

            switch (error)
            {
                case InitializationFailureReason.AppNotKnown:
                    _log.Error("Is your App correctly uploaded on the relevant publisher console?");
                    break;
                case InitializationFailureReason.PurchasingUnavailable:
                    // Ask the user if billing is disabled in device settings.
                    _log.Error("Billing disabled!");
                    break;
                case InitializationFailureReason.NoProductsAvailable:
                    // Developer configuration error; check product metadata.
                    _log.Error("No products available for purchase!");
                    break;
            }

            InitializationFailed = true;
            InitializationFailureReason = error;
            StoreProductsListReceiveFailed?.Invoke(error);
        }

        /// <summary>
        /// Entry point for user purchases. It rejects a call while another purchase is in flight
        /// and fails at once when initialization failed. Otherwise it looks the id up in
        /// UnityProductsList, remembers it as _tempInappProduct and starts the store purchase. An
        /// id the store did not return is only logged, and no failure event is raised.
        /// </summary>
        public void BuyItem(InAppProductId productId)
        {
            if (IsPurchasing)
            {
                _log.Error("Buying Other Product");
                return;
            }

            // Set before the failure checks, so the immediate initialization failure below still
            // shows the failure overlay.
            _userInitiated = true;
            if (InitializationFailed)
            {
                OnPurchaseFailed(string.Empty, PurchaseFailureReason);
                return;
            }

            _productId = productId.ToString();

            // If we've already set up our plugins, start the purchase process.
            if (Array.Exists(UnityProductsList, product => product.definition.id.Equals(_productId)))
            {
                var inAppProduct = new InAppProduct
                {
                    Id = productId.ToString(),
                    Type = Array
                        .Find(UnityProductsList, product => product.definition.id == _productId).definition.type
                };

                PurchaseItemStarted?.Invoke(productId);
                _tempInappProduct = inAppProduct;
                BuyProductWithId(inAppProduct.Id);
            }
            else
            {
                _log.Error(string.Format("Product Type ({0}) does not exist in IapProducts", productId));
            }
        }

        /// <summary>
        /// Starts the store purchase and shows the wait overlay; the result arrives later in
        /// ProcessPurchase or in the store's failure callback.
        /// </summary>
        private void BuyProductWithId(string productId)
        {
            if (IsInitialized)
            {
                var product = _mStoreController.products.WithID(productId);

                if (product != null && product.availableToPurchase)
                {
                    _log.Info(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                    IsPurchasing = true;
                    _mStoreController.InitiatePurchase(product);

                    Game.Instance.UIController.ToggleOverlay(ContentType.PleaseWait, true);
                }
                else
                {
                    _log.Warning(
                        "BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                    // Cleared before reporting, so this failure raises the event with false and
                    // shows no overlay.
                    _userInitiated = false;
                    OnPurchaseFailed(productId, PurchaseFailureReason.ProductUnavailable);
                }
            }
            else
            {
                _log.Error("BuyProductID FAIL. Not initialized.");
                _userInitiated = false;
                OnPurchaseFailed(productId, PurchaseFailureReason.PurchasingUnavailable);
            }
        }

        /// <summary>
        /// Called by the store for each purchase, whether user-started, replayed or restored. It
        /// does no validation itself but queues a LocalProduct; the return value decides whether
        /// the store keeps the transaction open until ConfirmPendingPurchase.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            _log.Info("Process Purchase Start");
            IsPurchasing = false;

            var purchaseProduct = args.purchasedProduct;
            var storeProduct = new InAppProduct
            {
                Type = purchaseProduct.definition.type,
                Id = purchaseProduct.definition.id
            };

            // A purchase without a receipt, or whose product is no longer available, is reported
            // as failed and marked Complete instead of being queued.
            if (storeProduct == null || !purchaseProduct.hasReceipt || !purchaseProduct.availableToPurchase)
            {
                _log.Info("STORE PRODUCT NULL");
                _log.Warning(
                    string.Format(
                        "storeProduct == null {0}, !purchaseProduct.hasReceipt {1}, !purchaseProduct.availableToPurchase {2}",
                        storeProduct == null, !purchaseProduct.hasReceipt, !purchaseProduct.availableToPurchase));

                OnPurchaseFailed(purchaseProduct.definition.id, PurchaseFailureReason.ProductUnavailable);
                return PurchaseProcessingResult.Complete;
            }

            _log.Info("Process Purchase Start 1");

            var localProduct = new LocalProduct
            {
                Definition = purchaseProduct.definition,
                Metadata = purchaseProduct.metadata,
                Receipt = purchaseProduct.receipt,
                TransactionId = purchaseProduct.transactionID,
                IsNewPayment = _userInitiated ? 1 : 0,
                InAppProduct = storeProduct,
                PurchaseProduct = purchaseProduct
            };

            _log.Info("Product Receipt: " + purchaseProduct.receipt);
            _waitingPurchaseProductsQueue.Enqueue(localProduct);

            _log.Info("WaitingPurchaseProductsQueue Count >> " + _waitingPurchaseProductsQueue.Count);

            // Pending keeps a user-started purchase open until validation confirms it. Other
            // purchases are completed at once, though their queued entries are still validated.
            var result = _userInitiated
                ? PurchaseProcessingResult.Pending
                : PurchaseProcessingResult.Complete;

            return result;
        }

        /// <summary>
        /// Polls once a second of real time and starts the next validation when the queue has
        /// entries and none is running. ValidateProduct sets _isInProgress before returning, so the
        /// next pass waits instead of dequeuing again.
        /// </summary>
        private IEnumerator ValidateWaitingPaymentsQueue()
        {
            while (true)
            {
                if (_isInProgress || _waitingPurchaseProductsQueue.Count <= 0)
                {
                    yield return new WaitForSecondsRealtime(1f);
                    continue;
                }

                ValidateProduct();
            }
        }

        private void ValidateProduct()
        {
            _isInProgress = true;
            _log.Info(string.Format("Queue count: {0}", _waitingPurchaseProductsQueue.Count),
                "ValidateProduct");

            // The entry leaves the queue before its request is sent, so the queue count excludes
            // the purchase being validated.
            var product = _waitingPurchaseProductsQueue.Dequeue();
            _currentProduct = product;
            _productId = product.InAppProduct.Id;

            _log.Info("InProgress Definition >> " + product.Definition.id);
            _log.Info("InProgress Transaction >> " + product.TransactionId);

            // The callback clears the flag on the success path; the failure path and
            // ConfirmPendingPurchase clear it themselves.
            ValidateWaitingPayments(product.Receipt, delegate { _isInProgress = false; });
        }

        private void ValidateWaitingPayments(string receiptData, Action<bool> actionToInvoke = null)
        {
            StartCoroutine(ValidateWaitingPaymentCoroutine(receiptData, actionToInvoke));
        }

        private IEnumerator ValidateWaitingPaymentCoroutine(string receiptData, Action<bool> actionToInvoke = null)
        {
            _log.Info("Validate Payment");

            var request = new WWWForm();
            request.AddField("receipt", receiptData);
            request.AddField("appName", "NeonPlane");
            
            // The endpoint follows the queued product's type: subscriptions go to the subscription
            // validator, everything else to the product validator.
            string uri = _currentProduct.InAppProduct.Type == ProductType.Subscription
                ? _subscriptionValidationUrl
                : _productValidationUrl;

            var www = UnityWebRequest.Post(uri, request);

            yield return www.SendWebRequest();

            _log.Warning("Waiting Purchase Queue Count" + _waitingPurchaseProductsQueue.Count);

            // Any status other than 200 counts as invalid. A subscription also drops VIP state,
            // the purchase is reported as SignatureInvalid, and it is still confirmed so the store
            // stops holding it.
            if (www.responseCode != 200)
            {
                _log.Warning(string.Format("responseCode = {0}", www.responseCode));
                _log.Warning("Current Product: " + _currentProduct.TransactionId);

                if (_currentProduct.InAppProduct.Type == ProductType.Subscription)
                {
                    Game.Instance.PlayerData.SetVipState(false, string.Empty, 0);
                }

                OnPurchaseFailed(_currentProduct.Definition.id, PurchaseFailureReason.SignatureInvalid);
                ConfirmPendingPurchase(_currentProduct.PurchaseProduct);

                _isInProgress = false;
                yield break;
            }

            if (_currentProduct.InAppProduct.Type == ProductType.Subscription)
            {
                // The response carries the expiry as a Unix timestamp, which is stored with the
                // receipt through SetVipState.
                var data = JsonUtility.FromJson<SubscriptionDataDTO>(www.downloadHandler.text);

                _log.Warning("Subscription End Date: " + data.ExpireDate, "ValidateWaitingPaymentCoroutine");
                _log.Warning("Subscription End Date: " + data.ExpireDate.FromUnixTimestamp(),
                    "ValidateWaitingPaymentCoroutine");

                Game.Instance.PlayerData.SetVipState(true, _currentProduct.Receipt, data.ExpireDate);
                SubscriptionStarted?.Invoke(_currentProduct.Metadata, _userInitiated);
            }
            else if (_currentProduct.InAppProduct.Type == ProductType.NonConsumable)
            {
                // A non-consumable purchase turns on the ads flag in player data.
                Game.Instance.PlayerData.SetAdsState(true);
            }

            // Both subscription and non-consumable successes end here; this confirms the pending
            // purchase and raises the success event.
            OnInAppProductBought(true, new InAppProduct
            {
                Type = _currentProduct.Definition.type,
                Id = _currentProduct.Definition.id,
            });

            actionToInvoke?.Invoke(!www.isNetworkError);
        }

        /// <summary>
        /// Checks a given subscription receipt outside the purchase queue. It sets VIP state on
        /// status 200 and clears it on any other status, and raises no purchase events.
        /// </summary>
        public void ValidateSubscription(string receipt)
        {
            StartCoroutine(ValidateSubscriptionCoroutine(receipt));
        }

        private IEnumerator ValidateSubscriptionCoroutine(string receipt)
        {
            _log.Info("Validate Subscription");

            var request = new WWWForm();
            request.AddField("receipt", receipt);
            request.AddField("appName", "NeonPlane");

            var www = UnityWebRequest.Post(_subscriptionValidationUrl, request);

            yield return www.SendWebRequest();

            if (www.responseCode != 200)
            {
                _log.Info("Subscription Validation Failed!");

                Game.Instance.PlayerData.SetVipState(false, string.Empty, 0);
                yield break;
            }

            var data = JsonUtility.FromJson<SubscriptionDataDTO>(www.downloadHandler.text);

            _log.Warning("Subscription End Date: " + data.ExpireDate, "ValidateSubscription");
            _log.Warning("Subscription End Date: " + data.ExpireDate.FromUnixTimestamp(),
                "ValidateSubscription");

            Game.Instance.PlayerData.SetVipState(true, receipt, data.ExpireDate);
        }

        /// <summary>
        /// Confirms the current purchase first, then either reports failure or shows the success
        /// overlay for user-started purchases and raises PurchaseItemSuccessful. It clears
        /// _userInitiated afterwards, so later replayed purchases are not treated as user-started.
        /// </summary>
        private void OnInAppProductBought(bool opResult, InAppProduct inAppProduct)
        {
            _log.Warning("OpResult: " + opResult, "OnProductBought");
            _log.Warning("Current Product: " + _currentProduct.PurchaseProduct.transactionID, "OnProductBought");

            ConfirmPendingPurchase(_currentProduct.PurchaseProduct);

            if (!opResult || inAppProduct == null)
            {
                OnPurchaseFailed(_currentProduct.PurchaseProduct, PurchaseFailureReason.Unknown);
                return;
            }

            if (_userInitiated)
            {
                Game.Instance.UIController.ToggleOverlay(ContentType.PurchaseSuccessful, true);
            }

            PurchaseItemSuccessful?.Invoke(_currentProduct.Metadata, inAppProduct, _userInitiated);
            _userInitiated = false;
        }

        /// <summary>
        /// Tells the store the purchase is finished. It also clears _isInProgress, which lets the
        /// queue loop move on, and returns false without confirming before initialization or when
        /// the product has no receipt.
        /// </summary>
        private bool ConfirmPendingPurchase(Product product)
        {
            _log.Warning(string.Format("product id: {0}", product.definition.id));
            _log.Warning(string.Format("Confirm pending purchases. product hasReceipt: {0}", product.hasReceipt));
            _log.Warning(string.Format("Confirm pending purchases. initialized: {0}", IsInitialized));

            _isInProgress = false;

            if (!IsInitialized || !product.hasReceipt)
            {
                return false;
            }

            _log.Warning("Pending purchase condition passed, confirming pending purchase.");

            _mStoreController.ConfirmPendingPurchase(product);

            return true;
        }

        /// <summary>
        /// The product id is only logged. The event reports the current queued product if there is
        /// one, else the last product from BuyItem, which is null when neither exists.
        /// </summary>
        public void OnPurchaseFailed(string productId, PurchaseFailureReason failureReason)
        {
            _log.Warning(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                productId, failureReason));

            IsPurchasing = false;
            InAppProduct product = _currentProduct != null ? _currentProduct.InAppProduct : _tempInappProduct;
            PurchaseItemFailed?.Invoke(product, failureReason, _userInitiated);

            if (_userInitiated)
            {
                Game.Instance.UIController.ToggleOverlay(ContentType.PurchaseFailed, true);
            }

            _userInitiated = false;
        }

        /// <summary>
        /// Store failure callback, also called by OnInAppProductBought; it logs the store-specific
        /// id and otherwise behaves like the string overload.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            IsPurchasing = false;
            InAppProduct inAppProduct = _currentProduct != null ? _currentProduct.InAppProduct : _tempInappProduct;
            _log.Warning(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                product.definition.storeSpecificId, failureReason));

            PurchaseItemFailed?.Invoke(inAppProduct, failureReason, _userInitiated);

            if (_userInitiated)
            {
                Game.Instance.UIController.ToggleOverlay(ContentType.PurchaseFailed, true);
            }

            _userInitiated = false;
        }

        public Product GetUnityProduct(InAppProductId inAppProductId)
        {
            // All InAppProductId names are already lowercase, so ToLower leaves them unchanged;
            // the result is null before initialization or for an unregistered id.
            return UnityProductsList == null
                ? null
                : Array.Find(UnityProductsList,
                    x => x.definition.id == inAppProductId.ToString().ToLower());
        }

        /// <summary>
        /// Only iOS and macOS players ask the store to restore. Restored purchases arrive through
        /// ProcessPurchase with _userInitiated false and join the validation queue, and the wait
        /// overlay stays up until that queue empties. Other platforms report a failure with
        /// ExistingPurchasePending instead.
        /// </summary>
        public void RestorePurchases()
        {
            if (!IsInitialized)
            {
                _log.Warning("RestorePurchases FAIL. Not initialized.");
                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                _log.Info("RestorePurchases started ...");

                _isRestorePurchaseInProgress = true;
                Game.Instance.UIController.ToggleOverlay(ContentType.PleaseWait, true);

                var apple = _mStoreExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions((result) =>
                {
                    CoroutineController.Instance.StartChildCoroutine(WaitForValidation());
                    _log.Info(string.Format("RestorePurchases continuing: {0}. If no further messages, no purchases available to restore.", result));
                });
                return;
            }

            _log.Info("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            OnPurchaseFailed(string.Empty, PurchaseFailureReason.ExistingPurchasePending);
        }

        /// <summary>
        /// Hides the wait overlay once every queued purchase has been taken for validation; the
        /// condition is checked each frame.
        /// </summary>
        private IEnumerator WaitForValidation()
        {
            yield return new WaitUntil(() => _waitingPurchaseProductsQueue.Count == 0);

            _isRestorePurchaseInProgress = false;
            Game.Instance.UIController.ToggleOverlay(ContentType.PleaseWait, false);
        }

        /// <summary>
        /// Id and store type of a purchase, passed to the purchase events.
        /// </summary>
        [Serializable]
        public class InAppProduct
        {
            public string Id;

            public ProductType Type;
        }
        
        /// <summary>
        /// use only enum value from here else you'll face some issue with codes
        /// </summary>
        [Serializable]
        public enum InAppProductId
        {
            noads,
            sub_monthly,
            sub_yearly,
            sub_monthly_new,
            noads_new,
        }
    }
}
