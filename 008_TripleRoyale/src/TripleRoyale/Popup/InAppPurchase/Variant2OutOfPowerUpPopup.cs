/*
 * Out-of-power-up purchase popup that offers packs for one power-up type. Initialize reads the
 * type and the PowerupViewManager from its parameters, fetches the IAP and power-up managers, then
 * fills in prices, icons and highlighting. After that it disables that power-up and pauses
 * gameplay. A purchase formats the product id with the type and goes through IAPManager; on
 * success, tracking and a fly animation run and then the popup closes. Every CheckHide first runs
 * Dispose, which undoes the pause, interaction and highlight changes. ProductButtonInfo holds the
 * inspector data for each price button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using common_infra.Unity.UI.ScreenManager.Engine;
using Data.Persistence.PersistenceManagers;
using Managers;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using WELREREN;
using TripleRoyale.Common.AnimationHelpers;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.GameBoard;
using TripleRoyale.Powerup;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace TripleRoyale.Popup.InAppPurchase
{
    public class Variant1OutOfPowerUpStorePopup : PopupScreen
    {
        [SerializeField] private WELRERENImage[] powerUpIcons;
        [SerializeField] private TweenAnimation popupIn;
        [SerializeField] private TweenAnimation popupOut;
        [SerializeField] private PowerUpIAPPopupAnimationHelper powerUpIAPPopupAnimationHelper;
        [SerializeField] private List<ProductButtonInfo> productButtonInfos;
        [SerializeField] private GameObjectClickHandler gameObjectClickHandler;

        private PowerUpType _powerUpType;
        private IAPManager _iapManager;
        private PowerUpManager _powerUpManager;
        private string _productId;
        private PowerupViewManager _powerUpViewManager;

        /// <summary>
        /// Order matters: parameters must be stored before the visuals and setup steps use
        /// _powerUpType and _powerUpViewManager, and the dependencies must be fetched before
        /// UpdatePrices calls _iapManager.
        /// </summary>
        public override WellaLor.BaseScreen Initialize(params object[] parameters)
        {
            InitialiseParameters(parameters);
            GetDependencies();
            UpdateVisuals();
            SetupGame();

            return base.Initialize(parameters);
        }

        private void GetDependencies()
        {
            _iapManager = DependencyProvider.GetInstanceAsSingle<IAPManager>();
            _powerUpManager = DependencyProvider.GetInstanceAsSingle<PowerUpManager>();
        }

        /// <summary>
        /// parameters[0] must be a PowerUpType and parameters[1] a PowerupViewManager; a shorter
        /// array or other types throw at these casts.
        /// </summary>
        private void InitialiseParameters(object[] parameters)
        {
            _powerUpType = (PowerUpType)parameters[0];
            _powerUpViewManager = (PowerupViewManager)parameters[1];
        }

        private void SetupGame()
        {
            // Only the offered power-up is made non-interactable, under the "iap_oop" source tag;
            // Dispose re-enables it with the same tag.
            _powerUpViewManager.HandlePowerUpInteractibility("iap_oop", false, _powerUpType);
            _powerUpViewManager.RaiseGamePlayScreenTransition(Transitions.GamePause);
        }

        private void UpdateVisuals()
        {
            UpdatePrices();
            UpdateIcons();
            HighlightPowerUps();
        }

        private void HighlightPowerUps()
        {
            _powerUpViewManager.HighlightPowerUpsOnPopups(new List<PowerUpType>() { _powerUpType });
        }

        private void UpdateIcons()
        {
            foreach (var powerUpIcon in powerUpIcons)
            {
                powerUpIcon.sprite = GetSprite(_powerUpType);
            }
        }

        /// <summary>
        /// Each button's productId is a format template: {0} is replaced by the power-up type name
        /// and the result is lowercased, so a template "{0}_pack" with Shuffle becomes
        /// "shuffle_pack". If several bundles match, the last one wins. If none matches, the price
        /// stays 0 and is still shown, and the button is always set Active.
        /// </summary>
        private void UpdatePrices()
        {
            // Only the PowerUp catalog is searched here; the button's bundleType is not consulted.
            var bundles = _iapManager.GetBundlesForType(Economy.IAPResources.IAPBundle.BundleType.PowerUp);
            foreach (var button in productButtonInfos)
            {
                var id = string.Format(button.productId, _powerUpType).ToLower();
                decimal localisedPriceInDecimal = default;
                foreach (var bundle in bundles)
                {
                    if (bundle.ProductId.Equals(id))
                    { 
                        localisedPriceInDecimal = bundle.LocalisedPriceInDecimal;
                    }
                }
                button.buttonController.SetButtonState(ButtonState.Active, button.buttonProfile);
                button.buttonController.SetButtonLabel(_iapManager.ConvertCurrencyValueToLocalisedCurrencyString(localisedPriceInDecimal));
            }
        }

        private Sprite GetSprite(PowerUpType powerUpType)
        {
            return _powerUpViewManager.GetPowerUpSprite(powerUpType);
        }

        public override void IntroAnimation()
        {
            // The base intro runs only after the popupIn tween completes.
            popupIn.onComplete.AddListener(() => { base.IntroAnimation();});
            popupIn.PlayTween();
        }

        public override void OutroAnimation(Action outroCallback)
        {
            // The base outro, and with it outroCallback, is delayed until the popupOut tween
            // finishes.
            popupOut.onComplete.AddListener(() => {
                base.OutroAnimation(outroCallback);
            });
            popupOut.PlayTween();
        }

        /// <summary>
        /// Returns the Contents of the first PowerUp bundle whose ProductId exactly equals
        /// productId, or null if there is none.
        /// </summary>
        private List<Economy.IAPResources.IAPBundle.IAPBundleItem> GetPowerUpBundleInfo(string productId)
        {
            var powerUpBundles = _iapManager.GetBundlesForType(Economy.IAPResources.IAPBundle.BundleType.PowerUp);
            foreach (var bundle in powerUpBundles)
            {
                if (bundle.ProductId.Equals(productId))
                    return bundle.Contents;
            }

            return null;
        }

        /// <summary>
        /// Tinted taps are disabled first so the popup cannot be used during the animation. If the
        /// bundle is not found, the error is logged and the coroutine stops without closing the
        /// popup. The quantity comes from the first bundle item only, and OnCloseButtonClicked is
        /// passed as the animation's finish callback, so the popup hides once the icons have flown.
        /// </summary>
        IEnumerator TriggerPurchaseSuccessAnimation()
        {
            gameObjectClickHandler.SetTintInteractibility(false);
            var bundleBought = GetPowerUpBundleInfo(_productId);
            if (bundleBought == null)
            {
                Debug.LogError("The bundle info is null");
                yield break;
            }

            var quantity = bundleBought[0].quantity;
            popupOut.PlayTween();
            // The helper's coroutine is started on this popup, so StopAllCoroutines in Dispose
            // also stops it.
            StartCoroutine(powerUpIAPPopupAnimationHelper.StartPurchaseSuccessAnimation(_powerUpViewManager, "pf_PowerUpIcon", quantity,new List<PowerUpType>{ _powerUpType }, OnCloseButtonClicked));
        }

        /// <summary>
        /// The formatted, lowercased id is stored so that the success callbacks can look up the
        /// same bundle later.
        /// </summary>
        public void OnClickPurchase(string productId)
        {
            _productId = string.Format(productId, _powerUpType).ToLower();
            _iapManager.OnPurchaseClicked(_productId, "iap_oop", OnPurchaseSuccess, OnPurchaseFailed);
            SendPackageTracking(_productId);
        }

        private void OnPurchaseFailed(string obj)
        {
            Debug.LogError("Purchase Failed : "+obj);
        }

        private void OnPurchaseSuccess(string obj)
        {
            // The surfacing count is reset before tracking and the success animation start.
            DependencyProvider.GetInstanceAsSingle<GameStateManager>().ResetIAPPopupSurfacingCount();
            SendInventoryTracking();
            StartCoroutine(TriggerPurchaseSuccessAnimation());
        }

        /// <summary>
        /// An ad view is tracked with "w2e" in place of a product id, and the popup closes right
        /// away without waiting for the ad result.
        /// </summary>
        public void PlayAd()
        {
            SendPackageTracking("w2e");
            _powerUpManager.TriggerAdOnPowerUp(_powerUpType);
            CheckHide();
        }

        public override void SetViewTracking()
        {
            // A method group is assigned, so the tracking fields are read when the delegate is
            // invoked, not now.
            ViewDelegate = GetBaseTracking;
        }
        public override void SetCloseTracking()
        {
            CloseDelegate = GetBaseTracking;
        }

        private Tracking GetBaseTracking()
        {
            return new Tracking
            {
                K = "dialog",
                P = Core.TrackingUtils.GetPackPuzzleId(),
                C = Core.TrackingUtils.GetSeedIdAttemptNumber(),
                O = "iap_oop",
                G = _powerUpType.GetPowerUpString()
            };
        }

        private void SendPackageTracking(string productId)
        {
            Track.TrackCounter(new Tracking
            {
                K = "dialog",
                P = Core.TrackingUtils.GetPackPuzzleId(),
                C = Core.TrackingUtils.GetSeedIdAttemptNumber(),
                O = "iap_oop",
                F = productId,
                G = _powerUpType.GetPowerUpString()
            });
        }

        private void SendInventoryTracking()
        {
            var bundleBought = GetPowerUpBundleInfo(_productId);
            // Reports the current inventory for the offered power-up alongside the first bundle
            // item's quantity.
            Track.TrackCounter("inventory", "purchase", "iap_oop", _powerUpType.GetPowerUpString(), _powerUpManager.GetInventoryCountForPowerUp(_powerUpType).ToString(), bundleBought[0].quantity.ToString(), Core.TrackingUtils.GetPackPuzzleId());
        }

        public override void HardwareBackButtonPressed()
        {
            // Hardware back does nothing while this popup is open.
            return;
        }

        public void OnCloseButtonClicked()
        {
            CheckHide();
        }

        /// <summary>
        /// Dispose runs before the base hide, so every close path restores gameplay state: the
        /// close button, the ad button and the end of the success animation.
        /// </summary>
        public override bool CheckHide()
        {
            Dispose();
            return base.CheckHide();
        }

        /// <summary>
        /// Reverses SetupGame and HighlightPowerUps, and stops this popup's running coroutines,
        /// including the purchase animation.
        /// </summary>
        private void Dispose()
        {
            _powerUpViewManager.HandlePowerUpInteractibility("iap_oop", true, _powerUpType);
            _powerUpViewManager.RaiseGamePlayScreenTransition(Transitions.GameUnPause);
            StopAllCoroutines();
            _powerUpViewManager.UnHighlightPowerUpsOnPopups(new List<PowerUpType>() { _powerUpType });
        }
    }

    /// <summary>
    /// Inspector data for one price button. This popup ignores bundleType;
    /// Variant2OutOfPowerUpStorePopup uses it to choose the catalog and to decide whether productId
    /// is formatted.
    /// </summary>
    [Serializable]
    public class ProductButtonInfo
    {
        public string buttonProfile;
        public Economy.IAPResources.IAPBundle.BundleType bundleType;
        public ImageTextButtonController buttonController;
        public string productId;
    }
}
