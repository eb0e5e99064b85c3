/*
 * Decides how a revive on the level outro is paid for and then carries it out. Initialise caches
 * the game mode, the outcome and the services, reads an experiment variant and a runtime level
 * cap, subscribes to connectivity changes, and pushes the first button state through
 * OnReviveAvailabilityChange. RefreshUI picks one of four states: free, ad available, no internet
 * or no ads. It runs again on every connectivity change. OnClickRevive either grants a free
 * revive, deducting an inventory revive when the rules require it, or shows a rewarded ad whose
 * success runs Revive. Revive pauses the timer, signals the game board and the popup's state
 * machine, and then either adds time or undoes tiles and shuffles. Dispose must be called to
 * remove the connectivity subscription.
 */
using System;
using Ads;
using Data.ConfigData.GoldenTile;
using Data.Persistence.PersistenceManagers;
using Extensions;
using Managers;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using static Signals.LevelOutroSignal;
using SignalBus;
using TripleRoyale.DailyChallenge;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.GameBoard;
using TripleRoyale.GoldenTileEvent;
using TripleRoyale.Popup.LevelOutro.GoldenTile;
using TripleRoyale.TileMapArea;
using UnityEngine;
using System.Threading.Tasks;
using Transitions = TripleRoyale.GameBoard.Transitions;

namespace TripleRoyale.Popup.LevelOutro.LevelComplete
{
  public class LevelCompleteReviveHandler
  {
    /// <summary>
    /// Number of undo steps applied to the board on a tile-based revive.
    /// </summary>
    private const int TILES_TO_UNDO_REVIVE = 3;

    private const string FREE_REVIVE_EXP = "frev";
    /// <summary>
    /// Passed as the fallback to RuntimeWrapper.GetRuntimeValue for the free-revive level cap.
    /// </summary>
    private const int DEFAULT_FREE_REVIVE_CAP_LEVEL = 5;

    private const string RUNTIME_KEY_FREE_REVIVE = "frcp";

    /// <summary>
    /// Template whose {0} is later filled with a sprite tag, or with "" for a free revive.
    /// </summary>
    private const string REVIVE_BUTTON_LABLE = "{0} REVIVE";
    private const string ADS_AVAILABLE_SPRITE = "<sprite name=SpriteAsset_0>";
    private const string NO_ADS_AVAILABLE_SPRITE = "<sprite name=SpriteAsset_3>";
    private const string NO_INTERNET_SPRITE = "<sprite name=SpriteAsset_1>";


    /// <summary>
    /// Arguments: the first flag is true only in the ad-available state, the string is the
    /// formatted label, and the last flag is true only in the free state.
    /// </summary>
    public Action<bool, string, bool> OnReviveAvailabilityChange;

    private GameModeManager _gameModeManager;
    private DailyChallengeUtilities _dailyChallengeUtilities;
    private InventoryDataManager _inventoryDataManager;
    private LevelManager _levelManager;
    private LevelCompletePopupDailyChallenge _levelCompletePopupDailyChallenge;
    private SignalBus.SignalBus _signalBus;
    private GameplayStateCacheManager _gameplayStateCacheManager;
    private string _reviveLabelText;
    private int _freeReviveExperimentVariant;
    private int _freeReviveCapLevel;

    GameOverMode _gameOverMode;
    GameplayModes _gamePlayMode;
    bool _levelWon;
    bool _isTimerEligible;

    /// <summary>
    /// Raised only when a rewarded ad reports failure.
    /// </summary>
    public Action OnReviveFailed;

    #region Init

    /// <summary>
    /// Must run before OnClickRevive, because IsFreeReviveAvailable and Revive read the fields set
    /// here. It raises OnReviveAvailabilityChange at once, so listeners must be attached before
    /// this call.
    /// </summary>
    public void Initialise(GameOverMode gameOverMode, LevelCompletePopupDailyChallenge levelCompletePopupDailyChallenge, GameplayModes gameplayModes, bool levelWon)
    {
      _levelWon = levelWon;
      _gamePlayMode = gameplayModes;
      _levelCompletePopupDailyChallenge = levelCompletePopupDailyChallenge;
      _gameOverMode = gameOverMode;
      _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
      _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
      _dailyChallengeUtilities = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
      _inventoryDataManager = DependencyProvider.GetInstanceAsSingle<InventoryDataManager>();
      _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
      _gameplayStateCacheManager = DependencyProvider.GetInstanceAsSingle<GameplayStateCacheManager>();
      _freeReviveExperimentVariant = ExperimentWrapper.Instance.GetChosenVariant(FREE_REVIVE_EXP);
      _freeReviveCapLevel = RuntimeWrapper.GetRuntimeValue(RUNTIME_KEY_FREE_REVIVE, DEFAULT_FREE_REVIVE_CAP_LEVEL);
      _isTimerEligible = _gameplayStateCacheManager.IsTimerEligible;
      ConnectionWrapper.OnInternetConnectivityChange += OnInternetConnectivityChanged;
      UpdateReviveLabelText();
      RefreshUI();
    }

    /// <summary>
    /// Examples, with an extra time of 30: a daily challenge with the timer and a timer-over end
    /// gives "{0} +30sec". A daily challenge with the timer and any other end gives "{0} REVIVE
    /// +30sec". All other cases keep "{0} REVIVE".
    /// </summary>
    private void UpdateReviveLabelText()
    {
      _reviveLabelText = REVIVE_BUTTON_LABLE;
      // Reads the mode from GameModeManager rather than from the _gamePlayMode passed to
      // Initialise.
      if (_gameModeManager.GetGameMode() == GameplayModes.DailyChallenge)
      {
        if (_isTimerEligible)
        {
          string extraTimeText = _dailyChallengeUtilities.GetExtraTime(false).ToString() + "sec";
          if (_gameOverMode == GameOverMode.TimerOver)
          {
            _reviveLabelText = "{0} +" + extraTimeText;
            return;
          }
          _reviveLabelText = "{0} REVIVE +" + extraTimeText;
        }
      }
      else
      {
        _reviveLabelText = REVIVE_BUTTON_LABLE;
      }
    }

    private void OnInternetConnectivityChanged(bool obj)
    {
      RefreshUI();
    }

    /// <summary>
    /// Priority: a free revive wins over ads. With no eligible ad, a missing connection shows the
    /// no-internet state, and otherwise the no-ads state is shown.
    /// </summary>
    private void RefreshUI()
    {
      if (IsFreeReviveAvailable())
      {
        SetToFreeVisualState();
        return;
      }

      GameAdsManager gameAdsManager = DependencyProvider.GetInstanceAsSingle<GameAdsManager>();
      if (gameAdsManager.IsRewardedAdEligible())
      {
        SetToAdsAvailableState();
      }
      else
      {
        if (!gameAdsManager.IsRewardedAdEligible())
        {
          if (!ConnectionWrapper.IsInternetConnected(false))
          {
            SetToNoInternetState();
            return;
          }
          SetToAdsNotAvailableState();
        }
      }
    }

    private void SetToFreeVisualState()
    {
      // For a free revive {0} becomes "", so "{0} REVIVE" is shown as " REVIVE".
      OnReviveAvailabilityChange?.Invoke(false, string.Format(_reviveLabelText, ""), true);
    }

    private void SetToAdsAvailableState()
    {
      OnReviveAvailabilityChange?.Invoke(true, string.Format(_reviveLabelText, ADS_AVAILABLE_SPRITE), false);
    }

    private void SetToAdsNotAvailableState()
    {
      OnReviveAvailabilityChange?.Invoke(false, string.Format(_reviveLabelText, NO_ADS_AVAILABLE_SPRITE), false);
    }

    private void SetToNoInternetState()
    {
      OnReviveAvailabilityChange?.Invoke(false, string.Format(_reviveLabelText, NO_INTERNET_SPRITE), false);
    }

    /// <summary>
    /// Checks run in order. Normal play at level 1 is always free, whatever the experiment.
    /// Otherwise only experiment variant 1 can be free: normal play at or below the cap (level 4
    /// with a cap of 5, for example), or any mode with at least one revive in inventory.
    /// </summary>
    public bool IsFreeReviveAvailable()
    {
      // Free Revive at only Level 1 mode
      if (_levelManager.GetCurrentLevel() == 1 && _gamePlayMode == GameplayModes.NormalGamePlay)
      {
        return true;
      }
      if (_freeReviveExperimentVariant != 1)
      {
        return false;
      }

      if (_gamePlayMode == GameplayModes.NormalGamePlay && _levelManager.GetCurrentLevel() <= _freeReviveCapLevel)
      {
        return true;
      }
      if (_inventoryDataManager.GetInventoryCountForRevive() > 0)
      {
        return true;
      }
      return false;
    }

    private bool ShouldDeductFreeRevive()
    {
      // Deducts only when the free revive has to come from inventory, that is normal play above
      // the cap or a daily challenge. Example: with the default cap of 5, level 3 is free without
      // deduction, while level 8 with variant 1 and inventory deducts one.
      return IsFreeReviveAvailable() && ((_gamePlayMode == GameplayModes.NormalGamePlay && _levelManager.GetCurrentLevel() > _freeReviveCapLevel) || _gamePlayMode == GameplayModes.DailyChallenge);
    }
    #endregion
    #region OnRevive
    /// <summary>
    /// Ad eligibility is checked again at click time. Without an eligible ad only the failure
    /// tracking runs.
    /// </summary>
    private void ShowRewardedVideoForRevive()
    {
      SendWatchToEarnTracking("click");
      GameAdsManager gameAdsManager = DependencyProvider.GetInstanceAsSingle<GameAdsManager>();

      if (gameAdsManager.IsRewardedAdEligible())
      {
        // ReviveAction runs on a rewarded view, and AdWatchFailure runs on failure.
        gameAdsManager.TrySurfaceRewardedAds(ReviveAction, AdWatchFailure);
        return;
      }
      SendReviveTracking("fail");
      SendWatchToEarnTracking("fail");
    }

    private void AdWatchFailure()
    {
      OnReviveFailed?.Invoke();
      SendWatchToEarnTracking("fail");
    }

    private void ReviveAction()
    {
      // Starts the async Revive without awaiting it, so callers return before the revive finishes.
      Revive().SafeFireAndForget();
    }

    /// <summary>
    /// Steps are spaced by 500 ms delays. The signals and ReviveStart fire before any board change,
    /// and ReviveComplete is raised last.
    /// </summary>
    private async Task Revive()
    {
      _signalBus.Fire(new SignalPauseAndResumeCountDownTimer(true));
      _signalBus.Fire(new SignalGameOver(false));
      _levelCompletePopupDailyChallenge.RaiseGamePlayStateMachineEvent(Transitions.ReviveStart, "level_outro");

      SendReviveTracking("success");
      SendWatchToEarnTracking("success");

      await Task.Delay(500);

      TileRegistry tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
      TileRackFacade tileRack = DependencyProvider.GetInstanceAsSingle<TileRackFacade>();
      GameplayScreen gameplayScreen = PSScreenManager.GetTopMostTweenedScreen() as GameplayScreen;
      // When the top screen is not a GameplayScreen, the method stops here after ReviveStart,
      // without raising ReviveComplete.
      if (gameplayScreen == null)
      {
        return;
      }

      _levelCompletePopupDailyChallenge.CheckHide();
      await Task.Delay(500);

      // A daily challenge that ended on the timer, with the timer eligible, only gets extra time.
      // There is no undo or shuffle and no "grant" tracking.
      if (_gamePlayMode == GameplayModes.DailyChallenge && _gameplayStateCacheManager.IsTimerEligible && _gameOverMode == GameOverMode.TimerOver)
      {
        gameplayScreen.IncrementTimer();
        _levelCompletePopupDailyChallenge.RaiseGamePlayStateMachineEvent(Transitions.ReviveComplete, "level_outro");
        return;
      }

      for (int i = 0; i < TILES_TO_UNDO_REVIVE; i++)
      {
        // Whenever an undo returns Tiletype.none, the rack is rearranged. The loop still runs all
        // three iterations.
        if (tileRegistry.ExecuteUndo() == Tile.Tiletype.none)
        {
          tileRack.RearrangeTileRack();
        }
      }

      await Task.Delay(500);
      tileRegistry.ShuffleTiles();

      await Task.Delay(500);
      _levelCompletePopupDailyChallenge.RaiseGamePlayStateMachineEvent(Transitions.ReviveComplete, "level_outro");
      SendWatchToEarnTracking("grant");
    }
    #endregion

    #region OnClick
    public void OnClickRevive()
    {
      // Counted before any tracking, so SendReviveTracking reports a revive count that includes
      // this attempt.
      _levelCompletePopupDailyChallenge.IncrementRevivesUsed();
      SendClickTracking(GetReviveTrackingType());
      if (IsFreeReviveAvailable())
      {
        if (ShouldDeductFreeRevive())
        {
          _inventoryDataManager.TryDeductFreeRevive();
        }
        ReviveAction();
      }
      else
      {
        ShowRewardedVideoForRevive();
      }
    }

    private void SendClickTracking(string trackF, string trackS = "")
    {
      // The fifth field is "dp_outro" for daily challenge and "outro" otherwise, and the next
      // field is "clear" or "fail" depending on the level result.
      Track.TrackCounter("dialog", Core.TrackingUtils.GetPackPuzzleId(), Core.TrackingUtils.GetSeedIdAttemptNumber(), _gamePlayMode == GameplayModes.DailyChallenge ? "dp_outro" : "outro", trackF, _levelWon ? "clear" : "fail", trackS, "", "", "");
    }

    private void SendWatchToEarnTracking(string trackF)
    {
      Track.TrackCounter("dialog", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "w2e", trackF, GetReviveTrackingType(), Core.TrackingUtils.GetAdType(), "", "", "");
    }

    private string GetReviveTrackingType()
    {
      // "revive_time" for a timer-over end and "revive" for every other game over mode.
      return _gameOverMode == GameOverMode.TimerOver ? "revive_time" : "revive";
    }

    private void SendReviveTracking(string trackF)
    {
      TileRegistry tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
      // Also logs the revive count and the number of tiles left in the play area.
      Track.TrackCounter(Core.TrackingUtils.GetPuzzleKingdomTracking(), Core.TrackingUtils.GetPackPuzzleId(), Core.TrackingUtils.GetSeedIdAttemptNumber(), GetReviveTrackingType(), trackF, _levelCompletePopupDailyChallenge.GetRevivesUsed().ToString(), tileRegistry.GetPlayAreaTiles().Count.ToString(), "", "", "");
    }
    #endregion

    #region Dispose

    /// <summary>
    /// Removes the connectivity handler added in Initialise. Without it, later connectivity changes
    /// would still call RefreshUI on this instance.
    /// </summary>
    public void Dispose()
    {
      ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChanged;
    }

    #endregion
  }
}
