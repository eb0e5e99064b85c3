/*
 * Runs in-app purchases through Unity IAP. It loads the bundle catalogue from the IAPInfo asset,
 * registers enabled products and initializes the store, retrying on each reconnect until
 * OnInitialized arrives. OnInitialized copies store prices onto the bundles and flags those the
 * store returned; only enabled, store-present bundles count as valid for listing, buying or
 * granting. OnPurchaseClicked saves the caller's callbacks and source, then Unity IAP calls
 * ProcessPurchase, which grants the contents as rewards, tracks and completes, or
 * OnPurchaseFailed. Source and callbacks are single shared fields, so one purchase is tracked at a
 * time.
 */
using commonInfra.Unity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using com.adjust.sdk;
using com.adjust.sdk.purchase;
using Data.Persistence.PersistenceManagers;
using Economy.IAPResources;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using common_infra.Unity;
using TripleRoyale.Reward;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;


namespace Managers
{
    public class IAPManager : IDetailedStoreListener, IDisposable
    {
        /// <summary>
        /// Values taken from a purchase for tracking; as built here, purchaseToken holds the
        /// product's transaction id and developerPayload is always empty.
        /// </summary>
        public struct PurchaseReceipt
        {
            public readonly string productId;
            public readonly string transactionId;
            public readonly string purchaseToken;
            public readonly string developerPayload;
            
            public PurchaseReceipt(string productId, string transactionId, string purchaseToken, string developerPayload)
            {
                this.productId = productId;
                this.transactionId = transactionId;
                this.purchaseToken = purchaseToken;
                this.developerPayload = developerPayload;
            }
        }

        private const string CURRENCY = "USD";
        private const string IAP_INFO_SCRIPTABLE_OBJECT = "IAPInfo";
        private bool _isInitialized;
        /// <summary>
        /// Blocks a second Initialize call while one is pending; cleared on both success and
        /// failure so a later reconnect can try again.
        /// </summary>
        private bool _isInitializing;
        private string _purchaseSource;
        /// <summary>
        /// Keyed by product id; the bundle objects are changed in place as store data arrives
        /// (price, IsEnabled, PresentOnNativeStore).
        /// </summary>
        private Dictionary<string, IAPBundle> _iapBundles;
        private IStoreController _controller;
        private IExtensionProvider _extensions;
        
        /// <summary>
        /// Stays null until LoadIAPInfo finishes its asynchronous load, which keeps
        /// InitializeUnityPurchasing from running early on a connectivity event.
        /// </summary>
        private ConfigurationBuilder _builder = null;
        private Action<string> _purchaseFailed;
        private Action<string> _purchaseSuccess;

        private SignalBus.SignalBus _signalBus;
        /// <summary>
        /// Culture used to format prices; starts as the device culture and is replaced by one whose
        /// region uses the store's currency.
        /// </summary>
        private CultureInfo _currentCultureInfo;
         

        public IAPManager()
        {
            _isInitialized = false;
            _isInitializing = false;
            _builder = null;
            _currentCultureInfo = CultureInfo.CurrentCulture;
            // Subscribed before anything loads, so an offline or failed first attempt is retried
            // when the connection returns; only OnInitialized unsubscribes.
            ConnectionWrapper.OnInternetConnectivityChange += OnInternetConnectivityChange;
            LoadIAPInfo();
        }

        public bool IsInitialized()
        {
            return _isInitialized;
        }

        public bool IsInitializing()
        {
            return _isInitializing;
        }

        /// <summary>
        /// async void: the constructor returns before the asset is loaded, so until the store
        /// reports back, IsInitialized is false and product queries return nothing or invalid. A
        /// repeated ProductId in the asset overwrites the earlier bundle.
        /// </summary>
        private async void LoadIAPInfo()
        {
            if (!IsInitialized()) 
            {
                _iapBundles = new Dictionary<string, IAPBundle>();

                _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
                var aObjInfoList = await DependencyProvider.GetInstanceAsSingle<IAssetProvider>().LoadAssetAsync<IAPScriptableObject>(IAP_INFO_SCRIPTABLE_OBJECT);
                if (aObjInfoList != null) 
                { 
                    foreach(var item in aObjInfoList.bundles)
                    {
                        _iapBundles[item.ProductId] = item;
                        // Reset so that no bundle is valid until the store confirms it in
                        // OnInitialized.
                        _iapBundles[item.ProductId].PresentOnNativeStore = false;
                    }
                }
                else
                {
                    // Without the asset the dictionary stays empty, no products are added, and
                    // store initialization is still attempted.
                    Debug.LogError("Unable to read IAP Scriptable Object - IAP not initialized");
                }

                var module = StandardPurchasingModule.Instance();
                module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;
                _builder = ConfigurationBuilder.Instance(module);

                foreach (var item in _iapBundles.Values)
                {
                    // Disabled bundles are never registered, so the store never returns them and
                    // they can never become valid.
                    if (item.IsEnabled)
                    {
                        _builder.AddProduct(item.ProductId, item.ProductType);
                    }
                }

                InitializeUnityPurchasing();
            }

        }

        private void InitializeUnityPurchasing()
        {
            // Guards against duplicate calls from the end of LoadIAPInfo and from connectivity
            // events; the builder check covers reconnects before the load completes.
            if (!IsInitialized() && !IsInitializing() && _builder != null)
            {
                _isInitializing = true;
                UnityPurchasing.Initialize(this,_builder);
            }

        }


        /// <summary>
        /// Only a change to connected triggers a retry; losing the connection does nothing.
        /// </summary>
        private void OnInternetConnectivityChange(bool status)
        {
            if (status)
            {
                InitializeUnityPurchasing();
            }
        }


        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChange;

            _isInitialized = true;
            _isInitializing = false;
            _controller = controller;
            _extensions = extensions;

            string isoCode = "";
            foreach(var item in controller.products.all)
            {
                string productId = item.definition.id;
                if (_iapBundles.ContainsKey(productId))
                {
                    if (_iapBundles[productId].IsEnabled)
                    {
                        // A product the store returns without a price string or as not purchasable
                        // is switched off even if the catalogue enabled it; IsEnabled is never
                        // switched back on here.
                        if (string.IsNullOrEmpty(item.metadata.localizedPriceString) || !item.availableToPurchase)
                        {
                            _iapBundles[productId].IsEnabled = false;
                        }
                    }

                    // Prices and PresentOnNativeStore are set for every catalogue product the
                    // store returned, enabled or not; store products missing from the catalogue
                    // are skipped.
                    _iapBundles[productId].Price = item.metadata.localizedPriceString;
                    _iapBundles[productId].LocalisedPriceInDecimal = item.metadata.localizedPrice;
                    _iapBundles[productId].PresentOnNativeStore= true;
                    // Overwritten for each matched product, so the last one's currency code picks
                    // the culture; with no match it stays empty.
                    isoCode = item.metadata.isoCurrencyCode;
                }
            }

            SendInitialisationSuccessTracking();
            SetCurrentCultureInfo(isoCode);
        }

        private static void SendInitialisationSuccessTracking()
        {
            Track.TrackCounter(
                "store",
                "store_dialog",
                "initialize",
                "success", "", ConnectionWrapper.IsInternetConnected(false).ToString(),
                "",  "", "", "");
        }

        /// <summary>
        /// Scans specific cultures in the order .NET lists them and keeps the first whose region
        /// currency equals the code, e.g. EUR picks whichever euro-area culture comes first. With
        /// no match the previous culture is kept.
        /// </summary>
        private void SetCurrentCultureInfo(string isoCurrencyCode)
        {
            CultureInfo[] cinfo = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            foreach (var culture in cinfo)
            {
                    RegionInfo regionInfo = new RegionInfo(culture.Name);
                    if (regionInfo.ISOCurrencySymbol.Equals(isoCurrencyCode))
                    {
                       _currentCultureInfo = culture;
                        return;
                    }
            }
        }

        /// <summary>
        /// Overload without a message; forwards to the two-argument version with null.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            OnInitializeFailed(error,null);
        }

        public void OnInitializeFailed(InitializationFailureReason error, string message)
        {
            // Clearing the flag, while the connectivity subscription is still in place, lets the
            // next reconnect start a fresh attempt.
            _isInitializing = false;

            Debug.LogError("Unity IAP Initialization failed with err=" + error);
            SendInitialisationFailedTracking(error.ToString());
            if (!string.IsNullOrEmpty(message))
            {
                Debug.LogError("Unity IAP Initialization failed with message=" + message);
                SendInitialisationFailedTracking(message);
            }
        }

        private static void SendInitialisationFailedTracking(string error)
        {
            Track.TrackCounter(
                "store",
                "store_dialog",
                "initialize",
                "fail", error, ConnectionWrapper.IsInternetConnected(false).ToString(),
                "", "", "", "");
        }

        /// <summary>
        /// Order matters: the powerup sum is read before granting so SendCashTracking can report
        /// the gain, and _purchaseSource is cleared only after the tracking that uses it. The
        /// result is Complete even when granting fails, so the transaction is finished either way.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            var purchaseReceipt = ProcessPurchaseEventArgs(e);
            var transactionId = purchaseReceipt.transactionId;
            var productId = purchaseReceipt.productId;

            SendPurchaseTracking("success",productId);

            int powerupCount = Core.TrackingUtils.GetPowerUpsSumInInventory();
            //Grant iAP product to user
            string error = "";
            var status = GrantBundle(productId, ref error);

            SendGrantTracking(status, transactionId, productId, error);

            // Payer status and the success callback are applied whatever the grant result was.
            DependencyProvider.GetInstanceAsSingle<GameStateManager>()?.SetPayerStatus(true);
            _purchaseSuccess?.Invoke(productId);

            VerifyAdjustPurchase(purchaseReceipt);
            
            SendCashTracking(productId, powerupCount);
            _purchaseSource = string.Empty;
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Tracks two purchase events, one carrying the failure reason and one the product id,
        /// before the failure callback runs and the source is cleared.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            Debug.LogError("Unity IAP Purchased failed with reason=" + p + "and product id : "+i.definition.id);
            SendPurchaseTracking("failed", p.ToString());
            SendPurchaseTracking("fail", i.definition.id);
            _purchaseFailed?.Invoke(i.definition.id);
            _purchaseSource = string.Empty;
        }

        /// <summary>
        /// Runs the reason-based overload first, so the failure callback fires and _purchaseSource
        /// is cleared before the message is tracked, which is therefore tracked with an empty
        /// source.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureDescription failureDescription)
        {
            OnPurchaseFailed(product,failureDescription.reason);
            SendPurchaseTracking("failed",failureDescription.message);
            Debug.LogError("Unity IAP Purchased failed with message= " + failureDescription.message);
        }
        
        /// <summary>
        /// Defaults both transaction id and token to the product's transactionID. On Android it
        /// replaces the transaction id with orderId, found three JSON levels deep: Payload string,
        /// then its json string, then orderId. Any parse error is logged and the defaults are kept.
        /// </summary>
        private PurchaseReceipt ProcessPurchaseEventArgs(PurchaseEventArgs args)
        {
            var receipt = args.purchasedProduct.receipt;
            var productId = args.purchasedProduct.definition.id;
            var transactionId = args.purchasedProduct.transactionID;
            var purchaseToken = args.purchasedProduct.transactionID;
            var developerPayload = string.Empty;
            try
            {
                //Google Play Store Purchase Receipt Parse
                if (PSUtil.GetPlatform() == (int)Platforms.Android)
                {
                    var receiptDic = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(receipt);
                    if (receiptDic.ContainsKey("Payload"))
                    {   
                        var payloadDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>((string)receiptDic["Payload"]);
                                
                        if (payloadDict.ContainsKey("json"))
                        {
                            var jsonDict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>((string)payloadDict["json"]);
                                    
                            if (jsonDict.ContainsKey("orderId"))
                            {
                                transactionId = (string)jsonDict["orderId"];
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                //Error in receipt parsing
                Debug.LogError("Error in parsing purchase receipt: "+ Ex.Message +"\n"+Ex.StackTrace);
            }

            return new PurchaseReceipt(productId, transactionId, purchaseToken, developerPayload);
        }

        /// <summary>
        /// Returns true only when the product is valid and every item was granted without throwing;
        /// otherwise error holds ProductInvalid or the exception message. A throw partway leaves
        /// earlier items already granted, and item types other than the three powerups are skipped.
        /// </summary>
        private bool GrantBundle(string productId, ref string error)
        {
            try
            {
                if (IsProductValid(productId))
                {
                    var bundle = _iapBundles[productId];
                    var gameRewardsManager = DependencyProvider.GetInstanceAsSingle<GameRewardsManager>();
                    foreach (var item in bundle.Contents)
                    {
                        switch (item.item)
                        {
                            case IAPBundle.IAPBundleItemType.PowerUpUndo:
                                var gameRewardUndoManager = new GameReward(GameRewardType.UNDO,item.quantity);
                                gameRewardsManager.GrantReward(gameRewardUndoManager,"purchase","iap_oop");
                                break;
                            case IAPBundle.IAPBundleItemType.PowerUpShuffle:
                                var gameRewardShuffleManager = new GameReward(GameRewardType.SHUFFLE,item.quantity);
                                gameRewardsManager.GrantReward(gameRewardShuffleManager,"purchase","iap_oop");
                                break;
                            case IAPBundle.IAPBundleItemType.PowerUpWand:
                                var gameRewardWandManager = new GameReward(GameRewardType.WAND,item.quantity);
                                gameRewardsManager.GrantReward(gameRewardWandManager,"purchase","iap_oop");
                                break;
                        }
                    }

                    return true;
                }
                else
                {
                    error = "ProductInvalid";
                }

            }
            catch (Exception Ex)
            {
                Debug.LogError("Purchase grant failed due to error: "+Ex.Message + "\n" + Ex.StackTrace);
                error = Ex.Message;
            }
            
            return false;
        }

        /// <summary>
        /// Valid means the store finished initializing, the catalogue knows the id, the bundle is
        /// still enabled after the store checks, and the store returned it.
        /// </summary>
        private bool IsProductValid(string productId)
        {           
            if (IsInitialized() && _iapBundles != null && 
                _iapBundles.ContainsKey(productId) && 
                _iapBundles[productId].IsEnabled &&
                _iapBundles[productId].PresentOnNativeStore)
            {
                return true;
            }
            
            return false;
        }

        private void VerifyAdjustPurchase(PurchaseReceipt purchaseReceipt)
        {
            Action<ADJPVerificationInfo> onVerificationInfo = (verificationInfo) =>
            {
                PSThreadDispatcher.RunOnMainThread(() =>
                {
                    OnVerifyAdjustPurchaseDelegate(verificationInfo, purchaseReceipt);
                });
            };
        }

        /// <summary>
        /// Each verification state fires its own Adjust event; only a passed state reports revenue,
        /// using DollarPrice without its first character, e.g. "$4.99" becomes 4.99 in USD. A null
        /// state leaves verifyStatus empty, yet the verify event is still tracked.
        /// </summary>
        private void OnVerifyAdjustPurchaseDelegate(ADJPVerificationInfo verificationInfo, PurchaseReceipt purchaseReceipt )
        {
            try
            {
                if (IsProductValid(purchaseReceipt.productId))
                {
                    IAPBundle bundle = _iapBundles[purchaseReceipt.productId];
                    string verifyStatus = string.Empty;
                    AdjustEvent adjustEvent;
                    if (verificationInfo.VerificationState != null)
                        switch (verificationInfo.VerificationState)
                        {
                            case ADJPVerificationState.ADJPVerificationStateFailed:
                                AdjustGame.AdjustGameUtils.FireAdjustEvent("ADJUST_PURCHASE_FAILED_TOKEN", "purchase_failed");
                                verifyStatus = "failed";
                                break;
                            case ADJPVerificationState.ADJPVerificationStatePassed:
                                adjustEvent = new AdjustEvent("ADJUST_PURCHASE_COMPLETE_TOKEN");
                                adjustEvent.setRevenue(Convert.ToDouble(bundle.DollarPrice.Substring(1)), CURRENCY);
                                AdjustGame.AdjustGameUtils.FireAdjustEvent("ADJUST_PURCHASE_COMPLETE_TOKEN", "purchase_complete", adjustEvent);
                                Track.TrackCounter("store", "adjust_data", "source", "success",
                                    purchaseReceipt.transactionId, bundle.DollarPrice.Substring(1), "", "", "", "");
                                verifyStatus = "passed";
                                break;
                            case ADJPVerificationState.ADJPVerificationStateUnknown:
                                AdjustGame.AdjustGameUtils.FireAdjustEvent("ADJUST_PURCHASE_UNKNOWN_TOKEN", "purchase_unknown");
                                verifyStatus = "unknown";
                                break;
                            case ADJPVerificationState.ADJPVerificationStateNotVerified:
                                AdjustGame.AdjustGameUtils.FireAdjustEvent("ADJUST_PURCHASE_NOT_VERIFIED_TOKEN", "purchase_not_verified");
                                verifyStatus = "not-verified";
                                break;
                        }
                    Track.TrackCounter("store", "adjust_verify",
                        "", verifyStatus,
                        purchaseReceipt.transactionId, bundle.DollarPrice.Substring(1),
                        Core.TrackingUtils.GetPuzzleId());
                }
            }
            catch (Exception Ex)
            {
                Debug.LogError("Adjust Purchase verification response error: " + Ex.Message + "\n" + Ex.StackTrace);
            }
            
        }

        /// <summary>
        /// Returns only bundles that pass IsProductValid and match the type, highest Priority
        /// first; before initialization the list is empty.
        /// </summary>
        public List<IAPBundle> GetBundlesForType(IAPBundle.BundleType bundleType)
        {
            var bundles = new List<IAPBundle>();
            if (IsInitialized())
            {
                foreach (var bundle in _iapBundles.Values)
                {
                    if (IsProductValid(bundle.ProductId) && bundle.BundleInfo == bundleType)
                    {
                        bundles.Add(bundle);
                    }
                }
                return  bundles.OrderByDescending(b => b.Priority).ToList();
            }

            return bundles;
        }

        /// <summary>
        /// Before initialization it falls back to the device culture; afterwards it uses the
        /// culture matched to the store currency, so the same value gets that culture's symbol and
        /// decimal style.
        /// </summary>
        public string ConvertCurrencyValueToLocalisedCurrencyString(decimal currencyValue)
        {
            if(!_isInitialized)
            {
                _currentCultureInfo = CultureInfo.CurrentCulture;
            }
            return string.Format(_currentCultureInfo, "{0:C}", currencyValue);
        }

        /// <summary>
        /// The callbacks are stored even when no purchase starts. The three checks are independent:
        /// offline with an uninitialized store reports offline, store_not_initialised and
        /// product_invalid, in that order, to the failure callback. The purchase starts only when
        /// online, initialized and the product is valid.
        /// </summary>
        public void OnPurchaseClicked(string productId, string source, Action<string> onPurchaseSuccess,
            Action<string> onPurchaseFail)
        {
            _purchaseSuccess = onPurchaseSuccess;
            _purchaseFailed = onPurchaseFail;
            if (!ConnectionWrapper.IsInternetConnected(false))
            {
                SendStoreErrorOpenTracking("offline");
                _purchaseFailed?.Invoke("offline");
            }
            else
            {

                if (IsInitialized() && IsProductValid(productId))
                {
                    _purchaseSource = source;
                    SendPurchaseTracking("start",productId);
                    // The outcome arrives later through ProcessPurchase or OnPurchaseFailed.
                    _controller.InitiatePurchase(productId);
                }

            }


            if (!IsInitialized())
            {
                SendStoreErrorOpenTracking("store_not_initialised");
                _purchaseFailed?.Invoke("store_not_initialised");
            }

            if (!IsProductValid(productId))
            {
                SendStoreErrorOpenTracking("product_invalid");
                _purchaseFailed?.Invoke("product_invalid");
            }
        }

        private void SendStoreErrorOpenTracking(string trackF)
        {
            Track.TrackCounter(
                "dialog",
                Core.TrackingUtils.GetPackId(),
                Core.TrackingUtils.GetPuzzleId(),
                "store_error_open",
                trackF);
        }

        /// <summary>
        /// A successful grant is tracked with the source and pack/puzzle id, plus an extra cash
        /// event on Android; a failed grant tracks the error text instead of the product id.
        /// </summary>
        private void SendGrantTracking(bool status, string transactionId, string productId, string error)
        {
            if (status)
            {
                Track.TrackCounter("store",
                                                      _purchaseSource,
                                                      "grant", 
                                                      transactionId,
                                                      productId,
                                                      "",
                                                      Core.TrackingUtils.GetPackPuzzleId());

                if (PSUtil.GetPlatform() == (int)Platforms.Android)
                {
                    Track.TrackCounter("store",
                                       "cash",
                                       "grant", 
                                       transactionId,
                                       productId);
                }
            }
            else
            {
                Track.TrackCounter("store",
                                                      _purchaseSource,
                                                      "grant",
                                                      transactionId,
                                                      "error",
                                                      "",
                                                      error);
            }
        }

        /// <summary>
        /// Gain is the sum after granting minus the sum taken before it, e.g. 12 before and 17
        /// after reports 5 gained; products not in the catalogue are not tracked.
        /// </summary>
        private void SendCashTracking(string productId, int inventoryBeforeGranting)
        {
            if (!_iapBundles.ContainsKey(productId))
            {
                return;
            }
            int powerupCountAfter = Core.TrackingUtils.GetPowerUpsSumInInventory();
            int powerupCountGained = powerupCountAfter - inventoryBeforeGranting;
            Track.TrackCounter("cash",
                                                  "purchase",
                                                  _purchaseSource,
                                                  _iapBundles[productId].DollarPrice,
                                                  powerupCountAfter.ToString(),
                                                  powerupCountGained.ToString(),
                                                  Core.TrackingUtils.GetPackPuzzleId());
        }
        /// <summary>
        /// Uses the current _purchaseSource, which OnPurchaseClicked sets and the success and
        /// failure handlers clear.
        /// </summary>
        private void SendPurchaseTracking(string trackO, string trackF)
        {
            Track.TrackCounter("store",
                                                  _purchaseSource,
                                                  "purchase",
                                                  trackO,
                                                  trackF,
                                                  Core.TrackingUtils.GetPowerUpsSumInInventory().ToString(),
                                                  Core.TrackingUtils.GetPackPuzzleId());
        }

        public void Dispose()
        {
        }
    }
}
