/*
 * Out-of-power-up store popup that offers packs for the current power-up and special packs as
 * well. Initialize stores the type and view manager, fetches the managers and prices each button
 * from the PowerUp or Special catalog according to its bundleType. It then disables all three
 * power-ups and pauses gameplay. Intro and outro chain two tween stages each. Purchases go through
 * PurchaseNormalPacks or PurchaseSpecialPack. On success the bundle is resolved across both
 * catalogs, its power-up items are animated and per-type quantities are tracked before the popup
 * closes. Dispose restores all three power-ups and unpauses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using common_infra.Unity.UI.ScreenManager.Engine;
using Core;
using Data.Persistence.PersistenceManagers;
using Managers;
using ObsaRio.DependencyManagement;
using WELREREN;
using TripleRoyale.Common.AnimationHelpers;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.GameBoard;
using TripleRoyale.Powerup;
using UnityEngine;
using UnityEngine.UI;
using Economy.IAPResources;

namespace TripleRoyale.Popup.InAppPurchase
{
    public class Variant2OutOfPowerUpStorePopup : PopupScreen
    {
        [SerializeField] private WELRERENImage[] powerUpIcons;
        [SerializeField] private TweenAnimation popupIn;
        [SerializeField] private TweenAnimation popupOut;
        [SerializeField] private DoTweenAnimationSequencer elementsIn;
        [SerializeField] private DoTweenAnimationSequencer elementsOut;
        [SerializeField] private PowerUpIAPPopupAnimationHelper powerUpIAPPopupAnimationHelper;
        [SerializeField] private List<ProductButtonInfo> productButtonInfos;
        [SerializeField] private GameObjectClickHandler gameObjectClickHandler;

        private PowerUpType _powerUpType;
        private IAPManager _iapManager;
        private PowerUpManager _powerUpManager;
        private PowerupViewManager _powerUpViewManager;
        private string _productId;

        /// <summary>
        /// parameters[0] must be a PowerUpType and parameters[1] a PowerupViewManager. They are
        /// stored before the visuals and setup steps read them, and the managers are fetched before
        /// UpdatePrices uses _iapManager.
        /// </summary>
        public override WellaLor.BaseScreen Initialize(params object[] parameters)
        {
            InitialiseParameters(parameters);
            GetDependencies();
            UpdateVisuals();
            SetupGame();

            return base.Initialize(parameters);
        }

        private void SetupGame()
        {
            // Undo, Shuffle and Wand are all disabled, although only the offered type is
            // highlighted.
            HandlePowerUpInteractibility(false);
            _powerUpViewManager.RaiseGamePlayScreenTransition(Transitions.GamePause);
        }

        private void UpdateVisuals()
        {
            UpdatePrices();
            UpdateIcons();
            HighlightPowerUps();
        }

        /// <summary>
        /// For each button, a PowerUp button's template is formatted with the type name and
        /// lowercased: "{0}_pack" with Wand becomes "wand_pack", looked up among PowerUp bundles.
        /// Any other bundleType uses productId unchanged against the Special bundles. The last
        /// matching bundle wins; with no match the label shows a price of 0, and the button is made
        /// Active either way.
        /// </summary>
        private void UpdatePrices()
        {
            var powerUpBundles = _iapManager.GetBundlesForType(IAPBundle.BundleType.PowerUp);
            var specialBundles = _iapManager.GetBundlesForType(IAPBundle.BundleType.Special);
            foreach (var button in productButtonInfos)
            {
                var id = button.productId;
                var bundles = specialBundles;
                if (button.bundleType == IAPBundle.BundleType.PowerUp)
                {
                    id = string.Format(button.productId, _powerUpType).ToLower();
                    bundles = powerUpBundles;
                }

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

        private void HighlightPowerUps()
        {
            _powerUpViewManager.HighlightPowerUpsOnPopups(new List<PowerUpType>() { _powerUpType });
        }

        private void GetDependencies()
        {
            _iapManager = DependencyProvider.GetInstanceAsSingle<IAPManager>();
            _powerUpManager = DependencyProvider.GetInstanceAsSingle<PowerUpManager>();
        }

        private void InitialiseParameters(object[] parameters)
        {
            _powerUpType = (PowerUpType)parameters[0];
            _powerUpViewManager = (PowerupViewManager)parameters[1];
        }
        private void UpdateIcons()
        {
            foreach (var powerUpIcon in powerUpIcons)
            {
                powerUpIcon.sprite = GetSprite(_powerUpType);
            }
        }

        private Sprite GetSprite(PowerUpType powerUpType)
        {
            return _powerUpViewManager.GetPowerUpSprite(powerUpType);
        }

        /// <summary>
        /// Runs popupIn, then elementsIn, then the base intro, each stage starting from the
        /// previous one's completion.
        /// </summary>
        public override void IntroAnimation()
        {
            popupIn.onComplete.AddListener(() => {
                elementsIn.onComplete.AddListener(() => {
                    base.IntroAnimation();
                });

                elementsIn.Play();
            });
            popupIn.PlayTween();
        }

        /// <summary>
        /// The reverse of the intro: elementsOut, then popupOut, then the base outro with
        /// outroCallback.
        /// </summary>
        public override void OutroAnimation(Action outroCallback)
        {   
            elementsOut.onComplete.AddListener(() => {
                popupOut.onComplete.AddListener(() =>
                {
                    base.OutroAnimation(outroCallback);
                });
                popupOut.PlayTween();
            });
            elementsOut.Play();
        }

        /// <summary>
        /// Tinted taps are disabled first. A missing bundle is logged and ends the coroutine
        /// without closing the popup. The quantity passed on is that of the first item, while every
        /// power-up type in the bundle is animated. The popup closes through OnCloseButtonClicked
        /// when the helper finishes.
        /// </summary>
        IEnumerator StartPurchaseSuccessGratification()
        {
            gameObjectClickHandler.SetTintInteractibility(false);
            var bundleBought = GetPowerUpBundleInfo(_productId);
            if (bundleBought == null)
            {
                Debug.LogError("The bundle info is null");
                yield break;
            }

            var quantity = bundleBought[0].quantity;

            var powerUpsBought = GetPowerUpsBought(bundleBought);
            popupOut.PlayTween();

            StartCoroutine(powerUpIAPPopupAnimationHelper.StartPurchaseSuccessAnimation(_powerUpViewManager, "pf_PowerUpIcon", quantity, powerUpsBought, OnCloseButtonClicked));
        }

        /// <summary>
        /// Maps bundle items to power-up types in item order and skips any other item type.
        /// Repeated items repeat in the list: [Undo, Wand, Undo] gives Undo, Wand, Undo.
        /// </summary>
        private static List<PowerUpType> GetPowerUpsBought(List<Economy.IAPResources.IAPBundle.IAPBundleItem> bundleBought)
        {
            var powerupBought = new List<PowerUpType>();
            foreach (var bundle in bundleBought)
            {
                switch (bundle.item)
                {
                    case Economy.IAPResources.IAPBundle.IAPBundleItemType.PowerUpShuffle:
                        powerupBought.Add(PowerUpType.Shuffle);
                        break;
                    case Economy.IAPResources.IAPBundle.IAPBundleItemType.PowerUpUndo:
                        powerupBought.Add(PowerUpType.Undo);
                        break;
                    case Economy.IAPResources.IAPBundle.IAPBundleItemType.PowerUpWand:
                        powerupBought.Add(PowerUpType.Wand);
                        break;
                }
            }
            return powerupBought;
        }

        /// <summary>
        /// A special pack id is only lowercased, not formatted, before purchase and is kept in
        /// _productId for the success lookup.
        /// </summary>
        public void PurchaseSpecialPack(string productId)
        {
            _productId = productId.ToLower();
            _iapManager.OnPurchaseClicked(_productId, "iap_oop", OnPurchaseSuccess, OnPurchaseFailed);
            SendPackageTracking(_productId);
        }

        /// <summary>
        /// The template's {0} is replaced with the offered power-up type and the result is
        /// lowercased, as in UpdatePrices for PowerUp buttons.
        /// </summary>
        public void PurchaseNormalPacks(string productId)
        {
            _productId = string.Format(productId, _powerUpType).ToLower();
            _iapManager.OnPurchaseClicked(_productId, "iap_oop", OnPurchaseSuccess, OnPurchaseFailed);
            SendPackageTracking(_productId);
        }

        private void OnPurchaseFailed(string obj)
        {
            Debug.LogError($"Purchase failed: {obj}");
        }

        private void OnPurchaseSuccess(string obj)
        {
            // Inventory is tracked first, then the surfacing count is reset, then the
            // gratification coroutine starts.
            SendInventoryTracking();
            DependencyProvider.GetInstanceAsSingle<GameStateManager>().ResetIAPPopupSurfacingCount();
            StartCoroutine(StartPurchaseSuccessGratification());
        }

        /// <summary>
        /// Tracks "w2e" as the product, triggers the ad for the offered type and closes
        /// immediately.
        /// </summary>
        public void PlayAd()
        {
            SendPackageTracking("w2e");
            _powerUpManager.TriggerAdOnPowerUp(_powerUpType);
            CheckHide();
        }

        public override void HardwareBackButtonPressed()
        {
            return;
        }

        /// <summary>
        /// Searches the PowerUp catalog first and then the Special catalog, and returns the
        /// Contents of the first exact ProductId match, or null.
        /// </summary>
        private List<Economy.IAPResources.IAPBundle.IAPBundleItem> GetPowerUpBundleInfo(string productId)
        {
            var powerUpBundles = _iapManager.GetBundlesForType(IAPBundle.BundleType.PowerUp);
            foreach (var bundle in powerUpBundles)
            {
                if (bundle.ProductId.Equals(productId))
                    return bundle.Contents;
            }

            var specialBundles = _iapManager.GetBundlesForType(IAPBundle.BundleType.Special);
            foreach (var bundle in specialBundles)
            {
                if (bundle.ProductId.Equals(productId))
                    return bundle.Contents;
            }
            return null;
        }

        private void HandlePowerUpInteractibility(bool interactable)
        {
            // All three power-ups use the same "iap_oop" tag, so disabling in SetupGame and
            // re-enabling in Dispose act on the same state.
            _powerUpViewManager.HandlePowerUpInteractibility("iap_oop", interactable, PowerUpType.Undo);
            _powerUpViewManager.HandlePowerUpInteractibility("iap_oop", interactable, PowerUpType.Shuffle);
            _powerUpViewManager.HandlePowerUpInteractibility("iap_oop", interactable, PowerUpType.Wand);
        }

        public void OnCloseButtonClicked()
        {
            CheckHide();
        }

        /// <summary>
        /// Dispose runs before the base hide, so the game is unpaused and the power-ups are
        /// restored on every close path.
        /// </summary>
        public override bool CheckHide()
        {
            Dispose();
            return base.CheckHide();
        }

        /// <summary>
        /// Undoes SetupGame, stops the purchase coroutines and removes the highlight from all three
        /// power-ups, which covers the one type highlighted in Initialize.
        /// </summary>
        private void Dispose()
        {
            _powerUpViewManager.RaiseGamePlayScreenTransition(Transitions.GameUnPause);
            HandlePowerUpInteractibility(true);
            StopAllCoroutines();
            _powerUpViewManager.UnHighlightPowerUpsOnPopups(new List<PowerUpType>() { PowerUpType.Undo, PowerUpType.Shuffle, PowerUpType.Wand });
        }


        public override void SetViewTracking()
        {
            // A method group is assigned, so the tracking fields are evaluated when the view event
            // fires.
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

        /// <summary>
        /// Adds up the bundle quantities per power-up type, so repeated items accumulate, and
        /// ignores any other item type.
        /// </summary>
        private void SendInventoryTracking()
        {
            var bundleBought = GetPowerUpBundleInfo(_productId);

            int undoQuantity = 0;
            int shuffleQuantity = 0;
            int wandQuantity = 0;
            foreach (var item in bundleBought)
            {
                switch (item.item)
                {
                    case Economy.IAPResources.IAPBundle.IAPBundleItemType.PowerUpUndo:
                        undoQuantity += item.quantity;
                        break;
                    case Economy.IAPResources.IAPBundle.IAPBundleItemType.PowerUpShuffle:
                        shuffleQuantity += item.quantity;
                        break;
                    case Economy.IAPResources.IAPBundle.IAPBundleItemType.PowerUpWand:
                        wandQuantity += item.quantity;
                        break;
                    default:
                        break;
                }
            }
            // The inventory counts are joined in the order Undo_Wand_Shuffle, but the purchased
            // quantities in the order Undo_Shuffle_Wand. For example, Undo 2 and Wand 3 bought
            // with inventory Undo 5, Wand 4, Shuffle 1 gives "5_4_1" and "2_0_3".
            Track.TrackCounter("inventory", "purchase", "iap_oop", _powerUpType.GetPowerUpString(), _powerUpManager.GetInventoryCountForPowerUp(PowerUpType.Undo).ToString() + "_" + _powerUpManager.GetInventoryCountForPowerUp(PowerUpType.Wand).ToString() +"_"+ _powerUpManager.GetInventoryCountForPowerUp(PowerUpType.Shuffle).ToString(), undoQuantity.ToString() + "_" + shuffleQuantity.ToString() + "_" + wandQuantity.ToString(), Core.TrackingUtils.GetPackPuzzleId());
        }
    }
}
