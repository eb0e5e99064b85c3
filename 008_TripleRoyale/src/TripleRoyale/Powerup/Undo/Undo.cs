/*
 * Drives the power-up button that reverts the last tile move through TileRegistry.ExecuteUndo. Its
 * flow matches the shuffle button: resolve managers, subscribe to board signals, draw the view and
 * register ad callbacks with PowerUpManager. A click then spends a charge or hands off to
 * PowerUpManager, and the ad path runs the undo after half a second. It differs in that
 * availability comes from TileRegistry.IsUndoAvailable, the unlock level is 2, and the locked and
 * no-move cases show a toaster. A click is ignored while the tile being undone is still animating.
 * The view redraws after each tile play and after each undo.
 */
namespace TripleRoyale.Powerup.Undo
{
    using System.Collections;
    using UnityEngine;
    using static Signals.GameBoardSignals;
    using ObsaRio.DependencyManagement;
    using Common_UI;
    using Common_UI.ButtonController;
    using Core;
    using HapticFeedback;
    using Managers;

    public class Undo : PowerUpViewBase
    {
        private PowerUpManager _powerUpManager;
        private SignalBus.SignalBus _signalBus;
        private LevelManager _levelManager;
        private GameBoard.TileRegistry _tileRegistry;
        /// <summary>
        /// True from the moment PlayToaster shows a toaster until its in-animation callback returns
        /// it to the pool. During that window, repeated clicks show no toaster and send no
        /// tracking.
        /// </summary>
        private bool _isToasterAnimationInProgress;
        private bool _isGameOver = false;

        /// <summary>
        /// {0} is filled with 2, which must match the threshold in IsPowerUpUnlocked.
        /// </summary>
        private const string UNDO_LOCKED_TOASTER_TEXT = "Unlocks at Level {0}";
        private const string UNDO_UNAVAILABLE_TOASTER_TEXT = "No moves to Undo";

        public override void Initialise(params object[] args)
        {
            _isGameOver = false;
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _powerUpManager = DependencyProvider.GetInstanceAsSingle<PowerUpManager>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _tileRegistry = DependencyProvider.GetInstanceAsSingle<GameBoard.TileRegistry>();

            _signalBus.Register<SignalTilePlayComplete>(OnTilePlayComplete);
            _signalBus.Register<SignalOnAnimationsStartComplete>(SetCanPowerUpBeUsed);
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
        
        private void RegisterForCallbacks()
        {
            _powerUpManager.RegisterForCallbacks(PowerUpType.Undo, ExecuteUndoPostAd, OnAdWatchFailure);
        }
        
        private void SetCanPowerUpBeUsed(SignalOnAnimationsStartComplete signalData)
        {
            IsAnimationOnGoing = signalData.IsAnimationOnGoing;
        }
        
        /// <summary>
        /// The first matching check wins: locked, then disabled when there is no move to undo, then
        /// usable, ads, no internet and loading. Unlike the shuffle view, the holder is activated
        /// only after the availability check, so the disabled state decides its own visibility.
        /// </summary>
        public void SetupView()
        {
            if (!IsPowerUpUnlocked())
            {
                SwitchToLockedState();
                return;
            }
            
            var undoInInventory = _powerUpManager.GetInventoryCountForPowerUp(PowerUpType.Undo);
            
            // With no move to undo, the button is disabled whatever the inventory or ad state is.
            if (!_tileRegistry.IsUndoAvailable())
            {
                SwitchToDisabledState(undoInInventory);
                return;
            }

            inventoryHolder.gameObject.SetActive(true);
            if (undoInInventory > 0)
            {
                SwitchToUsableState(undoInInventory);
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
        /// Stays Active while showing the loading sprite, so a click still reaches TryExecutingUndo
        /// and, with no charges, HandleOutOfPowerUp.
        /// </summary>
        private void SwitchToLoadingState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Active, "Undo_Active");
            adLabel.gameObject.SetActive(false);
            count.gameObject.SetActive(false);
            lockBanner.gameObject.SetActive(false);
            adLabel.gameObject.SetActive(true);
            adLabel.sprite = loadingSprite;
            inventoryHolder.color = loading;
        }
        
        private void SwitchToNoInternetState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Disabled, "Undo_Disable");
            count.gameObject.SetActive(false);
            adLabel.gameObject.SetActive(true);
            lockBanner.gameObject.SetActive(false);
            adLabel.sprite = noInternetSprite;
            inventoryHolder.color = noInternet;
        }
        
        private void SwitchToAdsState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Active, "Undo_Active");
            count.gameObject.SetActive(true);
            count.text = AD_LABEL;
            count.color = adLabelColor;
            adLabel.gameObject.SetActive(false);
            lockBanner.gameObject.SetActive(false);
            inventoryHolder.color = adsBackground;
        }
        
        private void SwitchToUsableState(int undoInInventory)
        {
            powerUpButtonController.SetButtonState(ButtonState.Active, "Undo_Active");
            count.gameObject.SetActive(true);
            count.text = undoInInventory.ToString();
            count.color = labelColor;
            adLabel.gameObject.SetActive(false);
            lockBanner.gameObject.SetActive(false);
            inventoryHolder.color = inventory;
        }
        
        private void SwitchToLockedState()
        {
            powerUpButtonController.SetButtonState(ButtonState.Disabled, "Undo_Disable");
            inventoryHolder.color = inventory;
            adLabel.sprite = lockSprite;
            adLabel.color = labelColor;
            // Must use the same level as IsPowerUpUnlocked and the locked toaster in OnClick.
            unlockLevel.text = string.Format(UNLOCK_LEVEL_FORMAT, 2);
            lockBanner.gameObject.SetActive(true);
            adLabel.gameObject.SetActive(true);
            count.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// The count stays visible when charges remain. With none, the holder is hidden.
        /// </summary>
        private void SwitchToDisabledState(int undoInInventory)
        {
            powerUpButtonController.SetButtonState(ButtonState.Disabled, "Undo_Disable");
            if (undoInInventory <= 0)
            {
                inventoryHolder.gameObject.SetActive(false);
                count.gameObject.SetActive(false);
            }
            else
            {
                inventoryHolder.gameObject.SetActive(true);
                count.text = undoInInventory.ToString();
                count.gameObject.SetActive(true);
            }
            adLabel.gameObject.SetActive(false);
            lockBanner.gameObject.SetActive(false);
        }

        private void OnTilePlayComplete(SignalTilePlayComplete obj)
        {
            SetupView();
        }
        
        /// <summary>
        /// The checks run in a fixed order: game over, then locked (toaster), then no move
        /// (toaster), then the tile still animating (silent), and finally the animation flag and
        /// CanPowerUpBeUsed.
        /// </summary>
        public override void OnClick()
        {
            if (_isGameOver)
            {
                return;
            }
            if (!IsPowerUpUnlocked())
            {
                PlayToaster(string.Format(UNDO_LOCKED_TOASTER_TEXT, 2), "powerup_locked");
                return;
            }

            if (!_tileRegistry.IsUndoAvailable())
            {
                PlayToaster(UNDO_UNAVAILABLE_TOASTER_TEXT, "powerup_unavailable");
                return;
            }

            // Undoing while the target tile is still animating is refused without feedback. The
            // player can click again once the animation ends.
            if (_tileRegistry.IsAnimationRunningOnTileToUndo())
            {
                return;
            }

            if (!IsAnimationOnGoing && CanPowerUpBeUsed())
            {
                TryExecutingUndo();
            }
        }
        
        /// <summary>
        /// Shows at most one toaster at a time. The flag is cleared only in the completion
        /// callback, after the toaster is back in the pool.
        /// </summary>
        private void PlayToaster(string message, string trackF)
        {
            if (_isToasterAnimationInProgress)
            {
                return;
            }
            var toaster = powerUpToasterProvider.GetToasterFromPool();
            toaster.SetParent(toasterHolder);
            toaster.UpdateToasterLabel(message);
            
            _isToasterAnimationInProgress = true;
            toaster.PlayToasterIn(() => 
            {
                powerUpToasterProvider.ReturnToasterToPool(toaster);
                _isToasterAnimationInProgress = false;
            });
            // The early return above means this event is sent only when a toaster is actually
            // shown.
            Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), "toaster", trackF, "undo", "", "", "", "");
        }
        
        /// <summary>
        /// Deduction success tracks "spend" and undoes at once. Otherwise AdWatchInProgress is set
        /// until one of the registered ad callbacks clears it.
        /// </summary>
        private void TryExecutingUndo()
        {
            if (_powerUpManager.TryDeductPowerUp(PowerUpType.Undo))
            {
                _powerUpManager.SendPowerUpClickTracking(PowerUpType.Undo, "spend");
                ExecuteUndo();
                return;
            }

            AdWatchInProgress = true;
            _powerUpManager.HandleOutOfPowerUp(PowerUpType.Undo);
        }

        /// <summary>
        /// Fires the animation signal with false so every listener accepts clicks again, then
        /// records the failure twice: once as a watch-to-earn event and once as an undo event.
        /// </summary>
        private void OnAdWatchFailure()
        {
            AdWatchInProgress = false;
            _signalBus.Fire(new SignalOnAnimationsStartComplete(false));
            SendWatchToEarnTracking("fail");
            SendUndoTracking("fail", "ad_failed");
        }
        
        private void SendUndoTracking(string trackF, string trackG)
        {
            // The rack count and play-area count joined by an underscore, for example "2_10".
            var num = _tileRegistry.GetTilesOfTileRack().Count + "_" +  _tileRegistry.GetPlayAreaTiles().Count;
            Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(), TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "undo", trackF, trackG, num, "", "", "");
        }
        
        private void SendWatchToEarnTracking(string trackF)
        {
            Track.TrackCounter("dialog", TrackingUtils.GetPackId(), TrackingUtils.GetPuzzleId(), "w2e", trackF, "undo", TrackingUtils.GetAdType(), "", "", "");
        }

        /// <summary>
        /// "grant" is tracked right after the coroutine starts, about half a second before the undo
        /// runs.
        /// </summary>
        private void ExecuteUndoPostAd()
        {
            AdWatchInProgress = false;
            SendWatchToEarnTracking("success");
            StartCoroutine(ExecuteUndoCoroutine());
            SendWatchToEarnTracking("grant");
        }

        private IEnumerator ExecuteUndoCoroutine()
        {
            // This delay separates the end of the ad from the undo.
            yield return new WaitForSeconds(0.5f);
            ExecuteUndo();
        }
        
        /// <summary>
        /// Blocks clicks through the animation signal before reverting the move. The tile type
        /// returned by ExecuteUndo is recorded in tracking. SetupView then reflects the new charge
        /// count and whether another undo is possible.
        /// </summary>
        private void ExecuteUndo()
        {
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
            GameEvents.Log("undo");
            _signalBus.Fire(new SignalPowerUpPlayed());
            var tileType = _tileRegistry.ExecuteUndo();
            SendUndoTracking("success", tileType.ToString());
            SetupView();
        }
        
        public override bool IsPowerUpUnlocked()
        {
            // Unlocked once the latest normal-challenge level is 2 or higher.
            return _levelManager.GetLatestLevelForNormalChallenge() >= 2;
        }

        public override bool IsLevelPowerUpUnlockLevel()
        {
            // True only when the current level is exactly 2.
            return _levelManager.GetCurrentLevel() == 2;
        }

        public override void Dispose()
        {
            // Removes the game-over and tile-play handlers before base cleanup.
            _signalBus.Unregister<SignalGameOver>(SignalGameOver);
            _signalBus.Unregister<SignalTilePlayComplete>(OnTilePlayComplete);
            base.Dispose();
        }
    }
}
