/*
 * Drives the power-up button that rearranges the tiles in the play area. SetupView picks the
 * button's look from the unlock level, the play-area tile count, the inventory, ad availability
 * and connectivity. Initialise resolves the shared managers through DependencyProvider, subscribes
 * to board signals, draws the view and registers this view's ad success and failure callbacks with
 * PowerUpManager. A click either spends an inventory charge and shuffles at once, or hands the
 * out-of-charges case to PowerUpManager. The success callback runs the shuffle after half a
 * second. Tile plays, undos and finished shuffles all redraw the view, and a game-over signal
 * blocks further clicks.
 */
namespace TripleRoyale.Powerup.Shuffle
{
    using System;
    using System.Collections;
    using Core;
    using UnityEngine;
    using ObsaRio.DependencyManagement;
    using HapticFeedback;
    using Managers;
    using static Signals.GameBoardSignals;
    using Common_UI;
    using Common_UI.ButtonController;
    using GameBoard;

    public class Shuffle : PowerUpViewBase
    {
        private PowerUpManager _powerUpManager;
        private LevelManager _levelManager;
        private SignalBus.SignalBus _signalBus;
        private TileRegistry _tileRegistry;
        /// <summary>
        /// Set by the game-over signal and reset in Initialise; while true, OnClick returns before
        /// it shows any toaster or starts any shuffle.
        /// </summary>
        private bool _isGameOver = false;
        
        /// <summary>
        /// The dependencies are resolved before the handlers are registered and before SetupView
        /// runs, because SetupView reads _powerUpManager, _levelManager and _tileRegistry.
        /// base.Initialise runs last, after the view has been drawn once.
        /// </summary>
        public override void Initialise(params object[] args)
        {
            _isGameOver = false;
            _powerUpManager = DependencyProvider.GetInstanceAsSingle<PowerUpManager>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _signalBus.Register<SignalTilePlayComplete>(OnTilePlayComplete);
            // ExecuteShuffle fires this signal with true and OnAdWatchFailure fires it with false,
            // so the flag it sets blocks clicks while a shuffle is playing out.
            _signalBus.Register<SignalOnAnimationsStartComplete>(SetCanPowerUpBeUsed);
            _signalBus.Register<SignalUndoPlayed>(OnUndoPlayed);
            _signalBus.Register<SignalGameOver>(SignalGameOver);
            IsAnimationOnGoing = false;
            SetupView();
            RegisterForCallbacks();
            base.Initialise(args);
        }
        
        private void SignalGameOver(SignalGameOver signal)
        {
            _isGameOver = signal.IsGameOver;
        }
        
        private void SetCanPowerUpBeUsed(SignalOnAnimationsStartComplete signalData)
        {
            IsAnimationOnGoing = signalData.IsAnimationOnGoing;
        }
        
        private void RegisterForCallbacks()
        {
            // PowerUpManager calls ExecuteShufflePostAd when an ad for a shuffle succeeds and
            // OnAdWatchFailure when it fails.
            _powerUpManager.RegisterForCallbacks(PowerUpType.Shuffle, ExecuteShufflePostAd, OnAdWatchFailure);
        }
        
        public override void OnClick()
        {
            if (_isGameOver)
            {
                return;
            }
            if (!IsPowerUpUnlocked())
            {
                Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), "toaster", "powerup_locked", "shuffle", "", "", "", "");
                var toaster = powerUpToasterProvider.GetToasterFromPool();
                toaster.SetParent(toasterHolder);
                // The literal 3 must stay equal to the threshold in IsPowerUpUnlocked, or the
                // toaster will name the wrong level.
                toaster.UpdateToasterLabel(string.Format("Unlocks at Level {0}", 3));
                toaster.PlayToasterIn(() => { powerUpToasterProvider.ReturnToasterToPool(toaster); });
                return;
            }

            // With zero or one tile in the play area a shuffle cannot change the layout, so the
            // click is ignored. SetupView shows the disabled state for the same condition.
            var playableTiles = DependencyProvider.GetInstanceAsSingle<TileRegistry>().GetPlayAreaTiles().Count;
            if (!IsAnimationOnGoing && CanPowerUpBeUsed() && playableTiles > 1)
            {
                TryExecuteShuffle();
            }
        }
        
        /// <summary>
        /// The first matching check wins. Locked comes first, then disabled for fewer than two
        /// tiles, usable when charges remain, then ads, no internet, and finally loading. Example:
        /// unlocked, 5 tiles, 0 charges, no ad ready and online gives the loading state.
        /// </summary>
        public void SetupView()
        {
            if (!IsPowerUpUnlocked())
            {
                SwitchToLockedState();
                return;
            }
            
            // The holder is shown before the tile-count check, and SwitchToDisabledState hides it
            // again when the inventory is empty.
            inventoryHolder.gameObject.SetActive(true);
            var shuffleInInventory = _powerUpManager.GetInventoryCountForPowerUp(PowerUpType.Shuffle);
            if (_tileRegistry.GetPlayAreaTiles().Count <= 1)
            {
                SwitchToDisabledState(shuffleInInventory);
                return;
            }
            
            if (shuffleInInventory > 0)
            {
                SwitchToUsableState(shuffleInInventory);
                return;
            }

            if (_powerUpManager.IsAdsAvailable())
            {
                SwitchToAdsState();
                return;
            }

            if (!ConnectionWrapper.IsInternetConnected(false))
            {
                SwitchToNoInternetState();
                return;
            }
            
            SwitchToLoadingState();
        }
        
        /// <summary>
        /// The button stays Active while the loading sprite shows. A click then reaches
        /// TryExecuteShuffle, which, with no charges left, hands over to HandleOutOfPowerUp.
        /// </summary>
        private void SwitchToLoadingState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Active, "Shuffle_Active");
            adLabel.gameObject.SetActive(false);
            count.gameObject.SetActive(false);
            adLabel.gameObject.SetActive(true);
            lockBanner.gameObject.SetActive(false);
            adLabel.sprite = loadingSprite;
            inventoryHolder.color = loading;
        }
        
        /// <summary>
        /// Offline with no charges and no ad ready, the button is disabled and shows the
        /// no-internet sprite.
        /// </summary>
        private void SwitchToNoInternetState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Disabled, "Shuffle_Disable");
            count.gameObject.SetActive(false);
            adLabel.gameObject.SetActive(true);
            adLabel.sprite = noInternetSprite;
            inventoryHolder.color = noInternet;
            lockBanner.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// The count label shows AD_LABEL in place of a number, in the ad colour, to mark that a
        /// click leads to an ad.
        /// </summary>
        private void SwitchToAdsState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Active, "Shuffle_Active");
            count.gameObject.SetActive(true);
            count.text = AD_LABEL;
            count.color = adLabelColor;
            adLabel.gameObject.SetActive(false);
            lockBanner.gameObject.SetActive(false);
            inventoryHolder.color = adsBackground;

        }
        
        private void SwitchToUsableState(int shuffleInInventory)
        {
            powerUpButtonController.SetButtonState(ButtonState.Active, "Shuffle_Active");
            // The count object is reactivated here, since an earlier state may have hidden it.
            count.gameObject.SetActive(true);
            count.text = shuffleInInventory.ToString();
            count.color = labelColor;
            adLabel.gameObject.SetActive(false);
            inventoryHolder.color = inventory;
            lockBanner.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// This state also forces the inventory holder visible, so the lock banner and lock sprite
        /// can be seen.
        /// </summary>
        private void SwitchToLockedState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Disabled, "Shuffle_Disable");
            inventoryHolder.color = inventory;
            adLabel.sprite = lockSprite;
            adLabel.color = labelColor;
            unlockLevel.text = string.Format(UNLOCK_LEVEL_FORMAT, 3);
            lockBanner.gameObject.SetActive(true);
            inventoryHolder.gameObject.SetActive(true);
            adLabel.gameObject.SetActive(true);
            count.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// With charges left, the count stays visible even though the button cannot be pressed.
        /// With none, the whole holder is hidden.
        /// </summary>
        private void SwitchToDisabledState(int shuffleInInventory)
        {
            powerUpButtonController.SetButtonState(ButtonState.Disabled, "Shuffle_Disable");
            if (shuffleInInventory <= 0)
            {
                inventoryHolder.gameObject.SetActive(false);
                count.gameObject.SetActive(false);
            }
            else
            {
                inventoryHolder.gameObject.SetActive(true);
                count.text = shuffleInInventory.ToString();
                count.gameObject.SetActive(true);
            }
            adLabel.gameObject.SetActive(false);
            lockBanner.gameObject.SetActive(false);
        }

        private void OnTilePlayComplete(SignalTilePlayComplete obj)
        {
            SetupView();
        }
        
        private void OnUndoPlayed(SignalUndoPlayed obj)
        {
            SetupView();
        }

        /// <summary>
        /// A successful deduction tracks "spend" and shuffles at once. Otherwise AdWatchInProgress
        /// is set before the hand-off, and one of the two registered callbacks clears it again.
        /// </summary>
        private void TryExecuteShuffle()
        {
            if (_powerUpManager.TryDeductPowerUp(PowerUpType.Shuffle))
            {
                _powerUpManager.SendPowerUpClickTracking(PowerUpType.Shuffle,"spend");
                ExecuteShuffle();
                return;
            }
            
            AdWatchInProgress = true;
            _powerUpManager.HandleOutOfPowerUp(PowerUpType.Shuffle);
        }

        /// <summary>
        /// The "grant" event is sent right after the coroutine starts, so it is recorded about half
        /// a second before the tiles actually move.
        /// </summary>
        private void ExecuteShufflePostAd()
        {
            AdWatchInProgress = false;
            SendWatchToEarnTracking("success");
            StartCoroutine(ExecuteShuffleCoroutine());
            SendWatchToEarnTracking("grant");
        }

        private IEnumerator ExecuteShuffleCoroutine()
        {
            // This half-second wait separates the end of the ad from the start of the shuffle.
            yield return new WaitForSeconds(0.5f);
            ExecuteShuffle();
        }
        
        /// <summary>
        /// The animation-start signal is fired with true first, so every listening view blocks
        /// clicks before the tiles move. SetupView runs at the end to show the reduced charge count
        /// and the new tile state.
        /// </summary>
        private void ExecuteShuffle()
        {
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
            GameEvents.Log("shuffle");
            _signalBus.Fire(new SignalPowerUpPlayed());
            _signalBus.Fire(new SignalShufflePlayed());
            DependencyProvider.GetInstanceAsSingle<TileRegistry>().ShuffleTiles();
            HapticFeedbackService.TriggerHapticFeedback(HapticType.Shuffle);

            SendShuffleTracking("success", TrackingUtils.GetTileFrequencyInPlayArea());
            SetupView();
        }

        /// <summary>
        /// Fires the animation signal with false so every listener's flag is cleared and buttons
        /// accept clicks again after the failed ad.
        /// </summary>
        private void OnAdWatchFailure()
        {
            AdWatchInProgress = false;
            _signalBus.Fire(new SignalOnAnimationsStartComplete(false));
            SendWatchToEarnTracking("fail");
            SendShuffleTracking("fail", "ad_failed");
        }
        
        private void SendShuffleTracking(string trackF, string trackG)
        {
            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            // Joins the rack count and the play-area count with an underscore; 3 rack tiles and 12
            // play-area tiles give "3_12".
            var num = _tileRegistry.GetTilesOfTileRack().Count + "_" + _tileRegistry.GetPlayAreaTiles().Count;
            Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "shuffle", trackF, trackG, num, "", "", "");
        }
        
        private void SendWatchToEarnTracking(string trackF)
        {
            Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), "w2e", trackF, "shuffle", TrackingUtils.GetAdType(), "", "", "");
        }

        /// <summary>
        /// Unlocked once the latest normal-challenge level reaches 3. For example, 2 keeps it
        /// locked and 3 unlocks it.
        /// </summary>
        public override bool IsPowerUpUnlocked()
        {
            return _levelManager.GetLatestLevelForNormalChallenge() >= 3;
        }

        /// <summary>
        /// True only when the current level is exactly 3, the level where this power-up unlocks.
        /// </summary>
        public override bool IsLevelPowerUpUnlockLevel()
        {
            return _levelManager.GetCurrentLevel() == 3;
        }

        public override void Dispose()
        {
            // Removes the game-over, tile-play and undo handlers before base cleanup, so a
            // disposed view no longer redraws on board signals.
            _signalBus.Unregister<SignalGameOver>(SignalGameOver);
            _signalBus.Unregister<SignalTilePlayComplete>(OnTilePlayComplete);
            _signalBus.Unregister<SignalUndoPlayed>(OnUndoPlayed);
            base.Dispose();
        }
    }
}
