/*
 * Base behaviour for the screen holding the play and daily challenge buttons. Subclasses supply
 * tracking and the hardware back action. Initialize resolves its managers, starts the music, sets
 * normal game mode, starts an async leaderboard HUD load and subscribes to connectivity changes.
 * Hide runs Dispose, which undoes that subscription, the button listeners and any pending content
 * download registration. The daily challenge button state is rebuilt by
 * UpdateDailyChallengeButtonUI. Its result is held in _dailyChallengeActive and
 * _dailyChallengeRequiresDownload, which the connectivity listener and the unregister step read
 * later.
 */
using Core;
using DG.Tweening;
using Managers;
using ObsaRio.DependencyManagement;
using WellaLor;
using WELREREN;
using TMPro;
using TripleRoyale.Common_UI;
using TripleRoyale.Common_UI.ButtonController;
using TripleRoyale.DailyChallenge.Utilities;
using Data.Download;
using TripleRoyale.GameBoard;
using TripleRoyale.Leaderboard;
using TripleRoyale.Leaderboard.ActiveLeaderboard;
using TripleRoyale.Sagamap;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.LLPScene
{
  public abstract class LLPScreen : TweenedScreen
  {
    private const string DailyChallengeLabel = "<sprite name=SpriteAsset_5> DAILY CHALLENGE";
    private const string DailyChallengeLockedLabel = "<sprite name=SpriteAsset_4> DAILY CHALLENGE";
    /// <summary>
    /// Formatted with the unlock level, so 15 gives "Unlocks after Level 15".
    /// </summary>
    private const string DC_UNLOCK_TEXT = "Unlocks after Level {0}";

    [SerializeField] protected ImageTextButtonController playButton;
    [SerializeField] protected ImageTextButtonController dailyChallengeCta;
    [SerializeField] private GameObject jewelNotifPrefab;
    [SerializeField] private WELRERENButton settingsButton;
    [SerializeField] private GameObject noInternetJewel;
    [SerializeField] private GameObject dailyChallengeButtonFooter;

    private GameObject _jewelNotifGameObject;
    private LevelManager _levelManager;
    private DailyChallengeUtilities _dailyChallengeUtilities;
    private AudioManager _audioManager;
    private GameModeManager _gameModeManager;
    private ObsaRio.AssetManagement.IAssetProvider _assetProvider;
    /// <summary>
    /// -1 means no week is registered for download. Any other value is the group passed to
    /// RegisterForWeekContentDownload and must be unregistered.
    /// </summary>
    private int _dailyChallengeWeekToDownload = -1;
    private LeaderboardManager _leaderboardManager;
    private LeaderboardIconManager _leaderboardIcon;

    private bool _dailyChallengeActive;
    private bool _dailyChallengeRequiresDownload;
    private bool _shouldShowJewelNotif;

    public override BaseScreen Initialize(params object[] parameters)
    {
      GetDependencies();
      _audioManager.SetupBackgroundMusic();
      _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
      InstantiateLeaderboardIcon();
      
      // This subscription is removed in Dispose, so Hide must run to stop further callbacks to
      // this screen.
      ConnectionWrapper.OnInternetConnectivityChange += OnInternetConnectivityChangedListener;;

      return base.Initialize(parameters);
    }

    /// <summary>
    /// async void, so Initialize returns before the HUD exists and _leaderboardIcon stays null
    /// until the instantiate finishes. Dispose checks it for null for this reason.
    /// </summary>
    private async void InstantiateLeaderboardIcon()
    {
      if (_leaderboardManager.IsAnyLeaderboardLive())
      {
        var leaderboardManager = _leaderboardManager.GetLiveLeaderboardManager();
        // The icon is created only for an Active or Completed live leaderboard, and not for other
        // states.
        if (leaderboardManager.GetLeaderboardState() is LeaderboardState.Active or LeaderboardState.Completed)
        {
          _leaderboardIcon = (await _assetProvider.InstantiateAsync("pf_LeaderBoard_HUD", transform)).GetComponent<LeaderboardIconManager>();
          _leaderboardIcon.Initialize(this);
        }
      }
    }

    private void GetDependencies()
    {
      _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
      _dailyChallengeUtilities = DependencyProvider.GetInstanceAsSingle<DailyChallengeUtilities>();
      _audioManager = DependencyProvider.GetInstanceAsSingle<AudioManager>();
      _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
      _assetProvider = DependencyProvider.GetInstanceAsSingle<ObsaRio.AssetManagement.IAssetProvider>();
      _leaderboardManager = DependencyProvider.GetInstanceAsSingle<LeaderboardManager>();
    }
    protected abstract void SendDailyChallengeTracking();
    protected abstract void SendSettingsButtonTracking();

    public void CollectableLevelCTAAnimation()
    {
      // Punches the scale by 10% over 0.2s with 10 vibrations and elasticity 1. The scale is then
      // reset to exactly one so the button never stays at a mid-tween size.
      playButton.transform.DOPunchScale(Vector3.one * 0.1f, 0.2f, 10, 1).OnComplete(() =>
      {
        playButton.transform.localScale = Vector3.one;
      });
    }

    public Transform GetLevelCTATransform()
    {
      return playButton.GetMidHolder;
    }

    /// <summary>
    /// The gate matches the one used for the auto popup: a nonzero experiment variant and enough
    /// levels cleared. Everything after the await runs later, once DoesContentRequireDownload
    /// finishes. The flags set here decide whether later connectivity changes redraw the button.
    /// </summary>
    protected async void UpdateDailyChallengeButtonUI(bool isConnected)
    {
      int totalLevelsCleared = _levelManager.GetTotalLevelsCleared();
      int levelNumberForDailyChallengeSurfacing = _dailyChallengeUtilities.GetLevelNumberForDailyChallengeSurfacing();
      if (ExperimentWrapper.Instance.GetChosenVariant("daily_challenge") != 0 &&
          totalLevelsCleared >= levelNumberForDailyChallengeSurfacing)
      {
        _dailyChallengeActive = true;
        var dailyChallengeContentDownloader = DependencyProvider.GetInstanceAsSingle<DailyChallengeContentDownloader>();
        var latestGroup = _levelManager.GetLatestGroupForDailyChallenge();
        _dailyChallengeRequiresDownload = await dailyChallengeContentDownloader.DoesContentRequireDownload(latestGroup);
        var isDcLocked = IsDcLocked();
          
        // Offline or locked both leave the button deactivated with the footer showing. The
        // no-internet jewel reflects only connectivity. The footer text is filled in only when the
        // feature is locked.
        if (!isConnected || isDcLocked)
        {
          noInternetJewel.SetActive(!isConnected);
          dailyChallengeCta.SetButtonState(ButtonState.Deactivated, "DailyChallenge_Deactivated");
          dailyChallengeButtonFooter.gameObject.SetActive(true);

          var dcUnlockText = dailyChallengeButtonFooter.GetComponent<WELRERENText>();
          if (isDcLocked)
          {
            dcUnlockText.SetText(string.Format(DC_UNLOCK_TEXT, _dailyChallengeUtilities.GetDailyChallengeUnlockLevel()));
          }
          else
          {
            dcUnlockText.SetText(string.Empty);
          }
          
          // Drops any earlier notification jewel so a deactivated button does not show it.
          if (_jewelNotifGameObject != null)
          {
            Destroy(_jewelNotifGameObject.gameObject);
          }
        }
        else
        {
          noInternetJewel.SetActive(false);
          dailyChallengeCta.SetButtonState(ButtonState.Active, "DailyChallenge_Active");
          dailyChallengeButtonFooter.gameObject.SetActive(false);
          
          // When content is missing, the button stays active but no jewel is shown. The week is
          // remembered so the registration can be removed on completion or on Hide.
          if (_dailyChallengeRequiresDownload)
          {
            dailyChallengeContentDownloader.RegisterForWeekContentDownload(latestGroup, OnDailyChallengeContentDownloadComplete);
            _dailyChallengeWeekToDownload = latestGroup;
          }
          else if (!_dailyChallengeUtilities.DidReachEndOfContent() && !_dailyChallengeUtilities.GetIsDailyChallengePlayedToday())
          {
            _jewelNotifGameObject = Instantiate(jewelNotifPrefab, dailyChallengeCta.gameObject.transform, false);
            _shouldShowJewelNotif = true;
          }
        }
      }
      else
      {
        _dailyChallengeActive = false;
        dailyChallengeCta.gameObject.SetActive(false);
        dailyChallengeButtonFooter.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Locked means the challenge was never opened (first-opened value 0), the player has reached
    /// the surfacing level, and it is not yet unlocked.
    /// </summary>
    private bool IsDcLocked()
    {
      int levelNumberForDailyChallengeSurfacing = _dailyChallengeUtilities.GetLevelNumberForDailyChallengeSurfacing();
      int totalLevelsCleared = _levelManager.GetTotalLevelsCleared();
      return _dailyChallengeUtilities.GetDailyChallengeFirstOpened() == 0 &&
             totalLevelsCleared >= levelNumberForDailyChallengeSurfacing &&
             !_dailyChallengeUtilities.IsDailyChallengeUnlocked();
    }

    public void OnDailyChallengeButtonClicked()
    {
      // Offline taps redraw the button as disconnected instead of opening the flow. This redraw
      // only happens if the daily challenge is currently active.
      if (!ConnectionWrapper.IsInternetConnected())
      {
        OnInternetConnectivityChangedListener(false);
        return;
      }
      
      _dailyChallengeUtilities.OpenDailyChallengeDirectFlow("home");
      SendDailyChallengeTracking();
    }

    protected void SetupSettingsButton()
    {
      settingsButton.onClick.AddListener(OnSettingsClicked);
    }

    private void OnSettingsClicked()
    {
      SendSettingsButtonTracking();
      PSScreenManager.ShowPopup<Popup.SettingsPopup>(SettingsMode.Sagamap);
    }

    /// <summary>
    /// The play button uses None when blocked and Active otherwise. The daily challenge button
    /// stays Deactivated while offline or locked in both cases, and otherwise follows the play
    /// button's state.
    /// </summary>
    public void SetLevelCtaInteraction(bool isInteractable)
    {
      if (!isInteractable)
      {
        playButton.SetButtonState(ButtonState.None, "Play_Active");
        if (!ConnectionWrapper.IsInternetConnected() || IsDcLocked())
        {
          dailyChallengeCta.SetButtonState(ButtonState.Deactivated, "DailyChallenge_Deactivated");
        }
        else
        {
          dailyChallengeCta.SetButtonState(ButtonState.None, "DailyChallenge_Active");
        }
      }
      else
      {
        playButton.SetButtonState(ButtonState.Active, "Play_Active");
        if (!ConnectionWrapper.IsInternetConnected() || IsDcLocked())
        {
          dailyChallengeCta.SetButtonState(ButtonState.Deactivated, "DailyChallenge_Deactivated");
        }
        else
        {
          dailyChallengeCta.SetButtonState(ButtonState.Active, "DailyChallenge_Active");
        }
      }
    }

    protected abstract void HardwareButtonAction();

    /// <summary>
    /// Open popups take the back press first. The subclass action runs only when none are open.
    /// </summary>
    public override void HardwareBackButtonPressed()
    {
      if (Popups.Count > 0)
      {
        base.HardwareBackButtonPressed();
        return;
      }
      
      HardwareButtonAction();
    }

    private void OnInternetConnectivityChangedListener(bool connected)
    {
      UpdateDailyChallengeVisuals(connected);
    }

    private void UpdateDailyChallengeVisuals(bool connected)
    {
      if (_dailyChallengeActive)
      {
        UpdateDailyChallengeButtonUI(connected);
      }
    }

    /// <summary>
    /// Completion removes this same handler through the unregister path, so it fires at most once
    /// per registration.
    /// </summary>
    private void OnDailyChallengeContentDownloadComplete(object key)
    {
      UnregisterDailyChallengeCallbacks();
    }

    /// <summary>
    /// Only a download that was registered while the feature was active is undone. The flag is
    /// cleared before unregistering, so a second call does nothing.
    /// </summary>
    private void UnregisterDailyChallengeCallbacks()
    {
      if (!_dailyChallengeActive)
      {
        return;
      }

      if (!_dailyChallengeRequiresDownload)
      {
        return;
      }

      _dailyChallengeRequiresDownload = false;
      var dailyChallengeContentDownloader = DependencyProvider.GetInstanceAsSingle<DailyChallengeContentDownloader>();
      if (_dailyChallengeWeekToDownload != -1)
      {
        dailyChallengeContentDownloader.UnregisterForWeekContentDownload(_dailyChallengeWeekToDownload, OnDailyChallengeContentDownloadComplete);
        _dailyChallengeWeekToDownload = -1;
      }
    }

    public override void Hide()
    {
      Dispose();
      base.Hide();
    }

    /// <summary>
    /// Shared by Hide. It releases the play button, the connectivity handler, the button listeners,
    /// any download registration and the leaderboard icon if it has loaded.
    /// </summary>
    private void Dispose()
    {
      playButton.Dispose();
      ConnectionWrapper.OnInternetConnectivityChange -= OnInternetConnectivityChangedListener;
      RemoveButtonListeners();
      UnregisterDailyChallengeCallbacks();
      if (_leaderboardIcon != null)
      {
        _leaderboardIcon.Dispose();
      }
    }

    void RemoveButtonListeners()
    {
      dailyChallengeCta.Dispose();
      settingsButton.onClick.RemoveAllListeners();
    }
  }
}
