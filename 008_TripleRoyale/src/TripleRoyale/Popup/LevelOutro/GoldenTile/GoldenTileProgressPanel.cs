/*
 * Shows the golden tile event's progress bar on the level outro, built on
 * ProgressiveRewardCollectionManager, which drives the fill. Initialize sets up the reward view
 * from the tier cached in GameplayStateCacheManager, starts an end-of-event countdown or shows
 * "Ended", logs a view event, and only then calls the base. The overrides hook into the base flow.
 * StartProgressFill keeps the caller's callback, and ProgressFillComplete logs and invokes it
 * while a tier is still active. GrantReward runs the reward panel coroutine, which ends in
 * UpdateProgressView, which either moves to the next tier or marks the event completed before
 * calling base.GrantReward. _hasDisposedCountDownTimer is shared by Initialize, UpdateProgressView
 * and Dispose to track whether the countdown still needs disposing.
 */
using System;
using Data.ConfigData.GoldenTile;
using ObsaRio.DependencyManagement;
using WELREREN;
using TripleRoyale.Common_UI;
using TripleRoyale.GameBoard;
using TripleRoyale.GoldenTileEvent;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Core;

namespace TripleRoyale.Popup.LevelOutro.GoldenTile
{
  public class GoldenTileProgressPanel : ProgressiveRewardCollectionManager
  {
    private const string ENDED_TEXT = "Ended";

    [SerializeField] private WELRERENText endTimeText;
    [SerializeField] private CountDownTimer countDownTimer;
    [SerializeField] private GoldenTileRewardPanel rewardPanel;
    [SerializeField] private GoldenTileRewardViewHandler goldenTileRewardViewHandler;
    [SerializeField] private Transform rewardHolder;
    [SerializeField] private ParticleSystem starParticle;
    [SerializeField] private DoTweenAnimationSequencer pulsateGoldenTileIcon;

    private GameObject _rewardIcon;
    /// <summary>
    /// Stored by StartProgressFill and invoked from ProgressFillComplete.
    /// </summary>
    private Action _onFillComplete;
    private GoldenTileEventManager _goldenTileEventManager;
    private GameplayStateCacheManager _gameplayStateCacheManager;
    /// <summary>
    /// True when no countdown was started, because the event had already ended, or when
    /// UpdateProgressView has already disposed it.
    /// </summary>
    private bool _hasDisposedCountDownTimer;

    public override void Initialize(int progressCurrentValue, int progressMaxValue)
    {
      // Reset on every Initialize so that a reused panel starts with a live timer state.
      _hasDisposedCountDownTimer = false;
      _goldenTileEventManager = DependencyProvider.GetInstanceAsSingle<GoldenTileEventManager>();
      _gameplayStateCacheManager = DependencyProvider.GetInstanceAsSingle<GameplayStateCacheManager>();
      _rewardIcon = goldenTileRewardViewHandler.gameObject;
      // Uses the tier cached in GameplayStateCacheManager as the starting view. UpdateProgressView
      // later switches to the event manager's active tier.
      goldenTileRewardViewHandler.SetupRewardView(_gameplayStateCacheManager.OldGoldenTileTierConfigData.GoldenTileTierRewards);
      rewardPanel.Initialize();

      // The countdown runs only while the event's end timestamp is still in the future. Otherwise
      // the static "Ended" text is shown, and the flag is set because there is no timer to
      // dispose.
      if (_goldenTileEventManager.GetEndOfEventTimeStamp() > PSUtil.GetCurrentTimestamp())
      {
        // The countdown timer fills in {0}.
        string countDownText = "Ends in: {0}";
        CountDownTimerCore countDownTimerCore = new CountDownTimerCore(_goldenTileEventManager.GetEndOfEventTimeStamp());
        countDownTimer.StartCountDown(countDownTimerCore, countDownText, ENDED_TEXT, false);
      }
      else
      {
        endTimeText.text = ENDED_TEXT;
        _hasDisposedCountDownTimer = true;
      }

      int tierId = _gameplayStateCacheManager.OldGoldenTileTierConfigData.GoldenTileTierId;
      int tileCurrent = progressCurrentValue;
      int tileMax = _gameplayStateCacheManager.OldGoldenTileTierConfigData.GoldenTileTierTarget;
      long timeLeft = _goldenTileEventManager.GetTimeLeftForEventInSeconds();
      // Example: tier 2, 15 tiles, a target of 40 and 3600 seconds left give "2_15_40_3600".
      string trackingString = $"{tierId}_{tileCurrent}_{tileMax}_{timeLeft}";
      Track.TrackCounter("golden_tile", TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "progress_bar", "view", trackingString, TrackingUtils.GetGoldenTileEventNum(), "", "", "");
      // The base is called last, after the reward view and the timer are in place.
      base.Initialize(progressCurrentValue, progressMaxValue);
    }

    public override void StartProgressFill(int toFill, Action callBack = null)
    {
      // Kept here as well as passed to the base, so that the ProgressFillComplete override can
      // invoke it.
      _onFillComplete = callBack;
      base.StartProgressFill(toFill, callBack);
    }

    public override void GrantReward()
    {
      // Without a reward panel this returns without calling base.GrantReward, so the base reward
      // flow does not continue.
      if (rewardPanel == null)
      {
        return;
      }
      rewardPanel.gameObject.SetActive(true);
      // UpdateProgressView runs when the reward coroutine finishes.
      StartCoroutine(rewardPanel.ShowGoldenTileReward(goldenTileRewardViewHandler, UpdateProgressView));
      // Runs right away, not after the coroutine.
      _goldenTileEventManager.CheckForPendingRewardGrant();
    }

    /// <summary>
    /// Runs after the reward animation. While the active tier id is at most the total tier count,
    /// it loads that tier. Past the last tier, it finishes the event.
    /// </summary>
    private void UpdateProgressView()
    {
      int tierId = _goldenTileEventManager.GetActiveTierId();
      if (tierId <= _goldenTileEventManager.GetTotalTiers())
      {
        // Moves the reward icon back under rewardHolder and resets its local transform, so it sits
        // at the holder's origin wherever the reward panel left it.
        _rewardIcon.transform.SetParent(rewardHolder);
        _rewardIcon.transform.localPosition = Vector3.zero;
        _rewardIcon.transform.localEulerAngles = Vector3.zero;
        _rewardIcon.transform.localScale = Vector3.one;

        GoldenTileTierConfigData tierConfigData = _goldenTileEventManager.GetTierDataByTierId(tierId);
        goldenTileRewardViewHandler.SetupRewardView(tierConfigData.GoldenTileTierRewards);
        int tierTarget = tierConfigData.GoldenTileTierTarget;
        // The slider restarts from 0 against the new tier's target, for example 0 to 60.
        slider.Setup(0, tierTarget);
        goldenTileRewardViewHandler.FadeInRewardView();
      }
      else
      {
        // Event finished: the fill is reset, the countdown is disposed only if still live, the
        // icon is hidden and "Completed" is shown.
        EventCompleteResetFill();
        if (!_hasDisposedCountDownTimer)
        {
          _hasDisposedCountDownTimer = true;
          countDownTimer.Dispose();
        }
        _rewardIcon.gameObject.SetActive(false);
        endTimeText.text = "Completed";
      }
      // Both branches hide the reward panel before the base continues its grant flow.
      rewardPanel.gameObject.SetActive(false);
      base.GrantReward();
    }

    public override void ProgressFillComplete()
    {
      // Once the active tier id is past the total tiers, no update is logged and _onFillComplete
      // is not invoked.
      if (_goldenTileEventManager.GetActiveTierId() <= _goldenTileEventManager.GetTotalTiers())
      {
        int tierId = _goldenTileEventManager.GetActiveTierId();
        int tileCurrent = _goldenTileEventManager.GetGoldenTilesCollected();
        int tileMax = _goldenTileEventManager.GetTierDataByTierId(tierId).GoldenTileTierTarget;
        long timeLeft = _goldenTileEventManager.GetTimeLeftForEventInSeconds();
        string trackingString = $"{tierId}_{tileCurrent}_{tileMax}_{timeLeft}";
        Track.TrackCounter("golden_tile", TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "progress_bar", "update", trackingString, TrackingUtils.GetGoldenTileEventNum(), "", "", "");
        _onFillComplete?.Invoke();
      }
    }

    public void OnProgressPanelClicked()
    {
      // Guards against clicks that arrive before Initialize has fetched the event manager.
      if (_goldenTileEventManager == null)
      {
        return;
      }
      int tierId = _goldenTileEventManager.GetActiveTierId();
      int tileCurrent = _goldenTileEventManager.GetGoldenTilesCollected();
      int tileMax = _goldenTileEventManager.GetTierDataByTierId(tierId).GoldenTileTierTarget;
      long timeLeft = _goldenTileEventManager.GetTimeLeftForEventInSeconds();
      string trackingString = $"{tierId}_{tileCurrent}_{tileMax}_{timeLeft}";
      Track.TrackCounter("golden_tile", TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), "progress_bar", "click", trackingString, TrackingUtils.GetGoldenTileEventNum(), "", "", "");
    }

    /// <summary>
    /// Disposes the countdown only if it was started and UpdateProgressView has not already
    /// disposed it.
    /// </summary>
    public void Dispose()
    {
      if (!_hasDisposedCountDownTimer)
      {
        countDownTimer.Dispose();
      }
    }

    /// <summary>
    /// Stopping before playing restarts the star particles on every pulse instead of letting a
    /// running emission continue.
    /// </summary>
    public void GoldenTileIconPulsate()
    {
      pulsateGoldenTileIcon.Play();
      starParticle.Stop();
      starParticle.Play();
    }
  }
}
