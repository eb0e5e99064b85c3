/*
 * Decides how the revive offer on a level outro is shown, and carries out the revive itself.
 * Initialise resolves services, reads the free-revive experiment variant and cap level, subscribes
 * to a static connectivity event, and builds a label template. It then pushes the first state
 * through OnReviveAvailabilityChange, so listeners have to be attached before Initialise to
 * receive it. OnClickRevive either revives at once (free, possibly deducting an inventory revive)
 * or shows a rewarded ad whose success callback starts the same revive. Revive pauses the
 * countdown, raises ReviveStart/ReviveComplete on the gameplay state machine, and then either adds
 * time or undoes tiles and shuffles. Dispose removes the static event subscription.
 */
using System;
using System.Threading.Tasks;
using Core;
using Data.Persistence.PersistenceManagers;
using Extensions;
using Managers;
using ObsaRio.DependencyManagement;
using static Signals.LevelOutroSignal;
using SignalBus;
using Ads;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.GameBoard;
using UnityEngine;

namespace TripleRoyale.Popup.LevelOutro.LevelCompleteVariant1
{
    public class LevelCompleteReviveHandlerVariant1
    {
        /// <summary>
        /// Number of undo attempts per revive; attempts that undo nothing still count toward the
        /// three.
        /// </summary>
        private const int TILES_TO_UNDO_REVIVE = 3;
        /// <summary>
        /// Experiment key; only variant 1 turns on the cap-level and inventory rules in
        /// IsFreeReviveAvailable.
        /// </summary>
        private const string FREE_REVIVE_EXP = "frev";
        /// <summary>
        /// Default cap level passed to RuntimeWrapper when it has no value for
        /// RUNTIME_KEY_FREE_REVIVE.
        /// </summary>
        private const int DEFAULT_FREE_REVIVE_CAP_LEVEL = 5;
        private const string RUNTIME_KEY_FREE_REVIVE = "frcp";

        /// <summary>
        /// The {0} slot is later filled by string.Format with one of the sprite tags below, or with
        /// an empty string in the free state.
        /// </summary>
        private const string REVIVE_BUTTON_LABLE = "{0} REVIVE";
        /// <summary>
        /// Inline rich-text sprite tags; which one goes into {0} depends on the availability state
        /// chosen in RefreshUI.
        /// </summary>
        private const string ADS_AVAILABLE_SPRITE = "<sprite name=SpriteAsset_0>";
        private const string NO_ADS_AVAILABLE_SPRITE = "<sprite name=SpriteAsset_3>";
        private const string NO_INTERNET_SPRITE = "<sprite name=SpriteAsset_1>";

        /// <summary>
        /// Arguments are (true only in the ads-available state, formatted label, true only in the
        /// free state).
        /// </summary>
        public Action<bool, string,bool> OnReviveAvailabilityChange;

        private GameModeManager _gameModeManager;
        private DailyChallengeUtilities _dailyChallengeUtilities;
        private InventoryDataManager _inventoryDataManager;
        private LevelManager _levelManager;
        private LevelCompletePopup.LevelCompletePopup _levelCompletePopup;
        private SignalBus.SignalBus _signalBus;
        private GameplayStateCacheManager _gameplayStateCacheManager;

        private string _reviveLabelText;
        private int _freeReviveExperimentVariant;
        private int _freeReviveCapLevel;
        private GameOverMode _gameOverMode;
        private GameplayModes _gamePlayMode;
        private bool _levelWon;

        /// <summary>
        /// Raised only when a rewarded ad fails through AdWatchFailure, not when an ad was
        /// ineligible at click time.
        /// </summary>
        public Action OnReviveFailed;

        /// <summary>
        /// Must be paired with Dispose because of the static ConnectivityWrapper subscription. It
        /// calls RefreshUI at the end, so OnReviveAvailabilityChange handlers should already be
        /// set.
        /// </summary>
        public void Initialise(GameOverMode gameOverMode, LevelCompletePopup.LevelCompletePopup levelCompletePopup, GameplayModes gameplayModes, bool levelWon)
        {
            _levelWon = levelWon;
            _gamePlayMode = gameplayModes;
            _levelCompletePopup = levelCompletePopup;
            _gameOverMode = gameOverMode;
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            _dailyChallengeUtilities = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
            _inventoryDataManager = DependencyProvider.GetInstanceAsSingle<InventoryDataManager>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _gameplayStateCacheManager = DependencyProvider.GetInstanceAsSingle<GameplayStateCacheManager>();
            _freeReviveExperimentVariant = ExperimentWrapper.Instance.GetChosenVariant(FREE_REVIVE_EXP);
            _freeReviveCapLevel =
                RuntimeWrapper.GetRuntimeValue<int>(RUNTIME_KEY_FREE_REVIVE, DEFAULT_FREE_REVIVE_CAP_LEVEL);
            ConnectionWrapper.OnInternetConnectivityChange += OnInternetConnectivityChanged;
            UpdateReviveLabelText();
            RefreshUI();
        }

        /// <summary>
        /// The double braces in the interpolated strings keep a literal {0} for later formatting.
        /// With an extra time of 30: not timer-eligible gives "{0} REVIVE", timer-eligible with
        /// TimerOver gives "{0} +30sec", and any other timer-eligible case gives "{0} REVIVE
        /// +30sec".
        /// </summary>
        private void UpdateReviveLabelText()
        {
            _reviveLabelText = REVIVE_BUTTON_LABLE;
            var gameplayStateCacheManager = DependencyProvider.GetInstanceAsSingle<GameplayStateCacheManager>();
            if (gameplayStateCacheManager.IsTimerEligible)
            {
                string formattedValue = _dailyChallengeUtilities.GetExtraTime().ToString() + "sec";
                if (_gameOverMode == GameOverMode.TimerOver)
                {
                    _reviveLabelText = $"{{0}} +{formattedValue}";
                    return;
                }
                _reviveLabelText = $"{{0}} REVIVE +{formattedValue}";
            }
        }

        /// <summary>
        /// The connectivity flag is ignored; the whole state is recomputed, because online status
        /// affects only the non-free, no-ad branch.
        /// </summary>
        private void OnInternetConnectivityChanged(bool obj)
        {
            RefreshUI();
        }

        /// <summary>
        /// Priority order: free revive, then rewarded ad available, then online but no ad, then
        /// offline. Only one state callback fires per refresh.
        /// </summary>
        private void RefreshUI()
        {
            if (IsFreeReviveAvailable())
            {
                SetToFreeVisualState();
            }
            else
            {
                GameAdsManager gameAdsManager =
                    DependencyProvider.GetInstanceAsSingle<GameAdsManager>();

                if (gameAdsManager.IsRewardedAdEligible())
                {
                    SetToAdsAvailableState();
                }
                else if (!gameAdsManager.IsRewardedAdEligible())
                {
                    if (ConnectionWrapper.IsInternetConnected())
                    {
                        SetToAdsNotAvailableState();
                    }
                    else
                    {
                        SetToNoInternetState();
                    }
                }
            }
        }

        private void SetToFreeVisualState()
        {
            // With the default template this produces " REVIVE", leading space included, since {0}
            // becomes an empty string.
            OnReviveAvailabilityChange?.Invoke(false, string.Format(_reviveLabelText, ""),true);
        }

        private void SetToAdsAvailableState()
        {
            OnReviveAvailabilityChange?.Invoke(true, string.Format(_reviveLabelText, ADS_AVAILABLE_SPRITE),false);
        }

        private void SetToAdsNotAvailableState()
        {
            OnReviveAvailabilityChange?.Invoke(false, string.Format(_reviveLabelText, NO_ADS_AVAILABLE_SPRITE),false);
        }

        private void SetToNoInternetState()
        {
            OnReviveAvailabilityChange?.Invoke(false, string.Format(_reviveLabelText, NO_INTERNET_SPRITE),false);
        }

        /// <summary>
        /// Level 1 in normal play is always free, whatever the experiment. Outside variant 1,
        /// nothing else is free. In variant 1 with a cap of 5: normal level 4 is free; a bonus
        /// level is free while the latest normal level is 5 or lower; otherwise any mode is free
        /// only if the inventory holds at least one revive. Example: normal level 8 with 0
        /// inventory returns false.
        /// </summary>
        public bool IsFreeReviveAvailable()
        {
            if ((_levelManager.GetCurrentLevel() == 1) && (_gamePlayMode == GameplayModes.NormalGamePlay))
            {
                return true;
            }

            if (_freeReviveExperimentVariant != 1)
            {
                return false;
            }
            
            if (_gamePlayMode == GameplayModes.NormalGamePlay &&
                _levelManager.GetCurrentLevel() <= _freeReviveCapLevel)
            {
                return true;
            }

            if ((_gamePlayMode == GameplayModes.BonusLevel) &&
                (_levelManager.GetLatestLevelForNormalChallenge() <= _freeReviveCapLevel))
            {
                return true;
            }
            
            if (_inventoryDataManager.GetInventoryCountForRevive() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deduction is chosen by mode, not by which rule granted the free revive. Normal play
        /// deducts only above the cap. Every free daily-challenge or bonus-level revive deducts,
        /// including a bonus level that qualified through the cap rule.
        /// </summary>
        private bool ShouldDeductFreeRevive()
        {
            if (IsFreeReviveAvailable())
            {
                return ((_gamePlayMode == GameplayModes.NormalGamePlay && _levelManager.GetCurrentLevel() > _freeReviveCapLevel) || 
                        _gamePlayMode == GameplayModes.DailyChallenge || 
                        _gamePlayMode == GameplayModes.BonusLevel);
            }
            return false;
        }

        /// <summary>
        /// Eligibility is checked again at click time. If no ad can be surfaced, only fail tracking
        /// is sent and no revive or OnReviveFailed follows.
        /// </summary>
        private void ShowRewardedVideoForRevive()
        {
            SendWatchToEarnTracking("click");
            GameAdsManager gameAdsManager = DependencyProvider.GetInstanceAsSingle<GameAdsManager>();
            if (gameAdsManager.IsRewardedAdEligible())
            {
                // ReviveAction runs on a completed ad and AdWatchFailure on a failed one.
                gameAdsManager.TrySurfaceRewardedAds(ReviveAction, AdWatchFailure);
            }
            else
            {
                SendReviveTracking("fail");
                SendWatchToEarnTracking("fail");
            }
        }

        private void AdWatchFailure()
        {
            OnReviveFailed?.Invoke();
            SendWatchToEarnTracking("fail");
        }

        /// <summary>
        /// Revive is started without being awaited, so the ad callback or click handler returns
        /// immediately.
        /// </summary>
        private void ReviveAction()
        {
            //revive code
            Revive().SafeFireAndForget();
        }

        /// <summary>
        /// The countdown is paused first, then ReviveStart is raised. If the top screen is not a
        /// GameplayScreen, the method returns after ReviveStart without raising ReviveComplete. The
        /// timer path waits about 1s in total; the undo path waits about 2s.
        /// </summary>
        private async Task Revive()
        {
            _signalBus.Fire(new SignalPauseAndResumeCountDownTimer(true));
            _levelCompletePopup.RaiseGamePlayStateMachineEvent(GameBoard.Transitions.ReviveStart, "level_outro");
            SendReviveTracking("success");
            SendWatchToEarnTracking("success");

            await Task.Delay(500);
            var tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            var tileRack = DependencyProvider.GetInstanceAsSingle<TileMapArea.TileRackFacade>();
            
            var gameplayScreen = PSScreenManager.GetTopMostTweenedScreen() as GameplayScreen;
            if (gameplayScreen == null)
            {
                return;
            }
            _levelCompletePopup.CheckHide();
            await Task.Delay(500);

            // Only daily-challenge and bonus-level runs that are timer-eligible and ended by
            // TimerOver get extra time instead of undoing tiles; normal play always takes the undo
            // path.
            if ((_gamePlayMode == GameplayModes.DailyChallenge || _gamePlayMode == GameplayModes.BonusLevel) &&
                _gameplayStateCacheManager.IsTimerEligible && _gameOverMode == GameOverMode.TimerOver)
            {
                //increase timer and return.
                gameplayScreen.IncrementTimer();
                _levelCompletePopup.RaiseGamePlayStateMachineEvent(GameBoard.Transitions.ReviveComplete, "level_outro");
                return;
            }

            // The rack is rearranged only when an undo actually returned a tile type. For example,
            // with just one undoable move, only the first iteration rearranges.
            for (int i = 0; i < TILES_TO_UNDO_REVIVE; i++)
            {
                if (tileRegistry.ExecuteUndo() != Tile.Tiletype.none)
                {
                    tileRack.RearrangeTileRack();
                }
            }
            await Task.Delay(500);
            // Shuffling happens after the undos and a half-second pause, and before ReviveComplete
            // is raised.
            tileRegistry.ShuffleTiles();
            await Task.Delay(500);
            _levelCompletePopup.RaiseGamePlayStateMachineEvent(GameBoard.Transitions.ReviveComplete, "level_outro");
            // "grant" tracking is sent only on the undo path, not when time was added.
            SendWatchToEarnTracking("grant");
        }

        /// <summary>
        /// The revive count is incremented before any tracking, so the count sent by
        /// SendReviveTracking during Revive already includes this revive.
        /// </summary>
        public void OnClickRevive()
        {
            _levelCompletePopup.IncrementRevivesUsed();
            SendClickTracking(GetReviveTrackingType());
            if (IsFreeReviveAvailable())
            {
                if (ShouldDeductFreeRevive())
                {
                    // The deduction result is not checked; the revive proceeds either way.
                    _inventoryDataManager.TryDeductFreeRevive();
                }
                ReviveAction();
            }
            else
            {
                ShowRewardedVideoForRevive();
            }
        }

        /// <summary>
        /// The last argument to TrackCounter is "clear" or "fail" depending on _levelWon; the
        /// optional trackS defaults to empty.
        /// </summary>
        private void SendClickTracking(string trackF, string trackS = "")
        {
            string packPuzzleId = Core.TrackingUtils.GetPackPuzzleId();
            string packSeedId = Core.TrackingUtils.GetSeedIdAttemptNumber();
            string outroTrack = GetTrackForOutro();
            
            
            Track.TrackCounter("dialog", packPuzzleId, packSeedId, 
                outroTrack, trackF, _levelWon ? "clear" : "fail", trackS, "", "", "");
        }

        private string GetTrackForOutro()
        {
            switch (_gamePlayMode)
            {
                case GameplayModes.DailyChallenge:
                    return "dp_outro";
                case GameplayModes.BonusLevel:
                    return "bonus_level_outro";
                default:
                    return "outro";
            }
        }

        /// <summary>
        /// Records the watch-to-earn steps: click, fail, success and grant.
        /// </summary>
        private void SendWatchToEarnTracking(string trackF)
        {
            Track.TrackCounter("dialog", Core.TrackingUtils.GetPackId(),Core.TrackingUtils.GetPuzzleId(),
                "w2e", trackF, 
                GetReviveTrackingType(), Core.TrackingUtils.GetAdType(), "", "", "");
        }

        /// <summary>
        /// Separates time-out revives from ordinary ones in every tracking call.
        /// </summary>
        private string GetReviveTrackingType()
        {
            return _gameOverMode == GameOverMode.TimerOver 
                ? "revive_time"
                : "revive";
        }

        /// <summary>
        /// Sent from Revive before any undo, so the tile count is the play-area count at the moment
        /// the revive starts.
        /// </summary>
        private void SendReviveTracking(string trackF)
        {
            var tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            string packPuzzleId = Core.TrackingUtils.GetPackPuzzleId();
            string packSeedId = Core.TrackingUtils.GetSeedIdAttemptNumber();
            var pzlKingdom = Core.TrackingUtils.GetPuzzleKingdomTracking();
            string track = GetReviveTrackingType();
            int revivesUsed = _levelCompletePopup.GetRevivesUsed();
            int tileCount = tileRegistry.GetPlayAreaTiles().Count;
            
            Track.TrackCounter(pzlKingdom, packPuzzleId, packSeedId, track,
                trackF , revivesUsed.ToString(), tileCount.ToString(), "", "", "");
        }

        /// <summary>
        /// Without this, the static event keeps a reference to this handler and RefreshUI keeps
        /// firing after the outro closes.
        /// </summary>
        public void Dispose()
        {
            ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChanged;
        }
    }
}
