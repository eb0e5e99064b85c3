/*
 * Runs watch-to-earn rewarded video over SytezoAdMediation. The constructor starts the native SDK,
 * hooks its callbacks, reads the ad_load_switch variant (refreshed on each gameplay-init signal),
 * loads runtime limits and saved progress, and resets progress on every day change.
 * PlayRewardedVideo stores the caller's callbacks for one play. A grant counts the watch, may
 * start a cooldown, saves, and calls success. A close calls cancel. Both then clear the stored
 * callbacks. With ad_load_switch variant 1, an unloaded ad still counts as watchable and is
 * reported as an immediate success.
 */
using System;
using System.Collections.Generic;
using Ads.SYTEZOAds.Mediation;
using Core;
using Data.Persistence.PersistenceManagers;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.DependencyManagement;
using Signals;
using static Signals.GameBoardSignals;
using SignalBus;
using UnityEngine;

namespace Ads.SYTEZOAds {
	public class SYTEZOAdsManager : IDisposable {

		private const string EXPERIMENT_KEY = "w2e";

		/// <summary>
		/// Runtime config values for watch to earn.
		/// 0 - Video watch limit for payers
		/// 1 - Video watch limit for non payers
		/// 2 - Cooldown duration in hours
		/// 3 - Reward amount
		/// </summary>
		private List<int> _runtimeData;

		/// <summary>
		/// These and KEY_COOLDOWN and KEY_REWARD_VALUE are indexes into _runtimeData, in the order
		/// given by its summary.
		/// </summary>
		private const int KEY_VIDEO_LIMIT_PAYER = 0;
		private const int KEY_VIDEO_LIMIT_NON_PAYER = 1;
		private int _lastVariant;
		private bool _dataLoaded;
		private const int UNLOCK_LEVEL = 0;
		/// <summary>
		/// Formatted with the variant, so variant 1 gives the runtime key "w2e1".
		/// </summary>
		private const string RUNTIME_KEY = EXPERIMENT_KEY + "{0}";

		private const string EVENT_AD_COMPLETE = "ad_complete";
		private const string EVENT_AD_PLAY = "ad_play";
		private const string EVENT_AD_CLICK = "ad_click";
		private const string EVENT_AD_CANCEL = "ad_cancel";

		/// <summary>
		/// PlayerPrefs keys for the saved watch count and cooldown timestamp.
		/// </summary>
		private const string PLAYER_PREFERENCE_USER_DATA_VIDEO_COUNT = "W2E_VC";
		private const string PLAYER_PREFERENCE_USER_DATA_COOLDOWN = "W2E_C";

		private const int KEY_REWARD_VALUE = 3;
		private const int KEY_COOLDOWN = 2;

		private const string EXPERIMENT_AD_LOAD_SWITCH = "ad_load_switch";
		
		private int _videoWatchCount;
		/// <summary>
		/// -1 means no cooldown has been set. This value is also the default after a reset or on
		/// first load.
		/// </summary>
		private long _coolDownTimestamp;
		private readonly GameStateManager _gameStateManager;
		private bool _adsLoaded;
		private readonly SytezoAdMediation _sytezoAdMediation;
		private int _lastAdLoadSwitchVariant;
		private readonly SignalBus.SignalBus _signalBus;

		private Action _onAdWatchSuccessful;
		private Action _onAdWatchCancelled;

		public Action OnAdLoadSuccessful;

		public SYTEZOAdsManager() {
			_runtimeData = new List<int>();
			_gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
			_sytezoAdMediation = new SytezoAdMediation();
			_sytezoAdMediation.InitializeSdk();
			RegisterForAdCallbacks();
			
			_lastAdLoadSwitchVariant = ExperimentWrapper.Instance.GetChosenVariant(EXPERIMENT_AD_LOAD_SWITCH);
			
			_signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
			// Re-reads the load-switch variant at each gameplay start, so a changed assignment is
			// picked up without restarting.
			_signalBus.Register<SignalGamePlayInitializeStarted>(CheckForAdsLoadExperiment);

			LoadAdData();
			RegisterForDayChange();
		}

		private void RegisterForDayChange() {
			PrireBexEvents.RegisterForDayChange(OnDayChange);
		}

		private void OnDayChange(int dayChangeCount) {
			// The day-change count is ignored. Every day change zeroes the count and clears the
			// cooldown.
			ResetUserProgress();
		}

		private void RegisterForAdCallbacks() {
			_sytezoAdMediation.OnRewardedVideoLoaded += OnRewardedVideoLoaded;
			_sytezoAdMediation.OnRewardedVideoAdOpened += OnRewardedVideoAdOpened;
			_sytezoAdMediation.OnRewardedVideoLoadFailed += OnRewardedVideoLoadFailed;
			_sytezoAdMediation.OnRewardedVideoClosed += OnRewardedVideoClosed;
			_sytezoAdMediation.OnRewardedVideoClicked += OnRewardedVideoClicked;
			_sytezoAdMediation.OnRewardedVideoAdRewarded += OnRewardedVideoAdRewarded;
		}

		private void ResetUserProgress() {
			_videoWatchCount = 0;
			_coolDownTimestamp = -1;
			SaveUserData();
		}

		private void SaveUserData() {
			PlayerPrefs.SetInt(PLAYER_PREFERENCE_USER_DATA_VIDEO_COUNT, _videoWatchCount);
			// PlayerPrefs stores ints, so the long timestamp is narrowed to int before saving.
			PlayerPrefs.SetInt(PLAYER_PREFERENCE_USER_DATA_COOLDOWN, (int)_coolDownTimestamp);
			PlayerPrefs.Save();
		}
		
		private void CheckForAdsLoadExperiment(SignalGamePlayInitializeStarted obj) {
			_lastAdLoadSwitchVariant = ExperimentWrapper.Instance.GetChosenVariant(EXPERIMENT_AD_LOAD_SWITCH);
		}

		private void LoadAdData() {
			LoadRuntimeData();
			LoadUserData();
		}

		private void LoadRuntimeData() {
			// GetW2EVariant returns 1, so this reads "w2e1" with "" as the fallback value.
			_runtimeData = RuntimeWrapper.GetRuntimeAsList<int>(string.Format(RUNTIME_KEY, GetW2EVariant(false)), "");
			if (_runtimeData == null || _runtimeData.Count == 0) {
				// Used when the runtime list is null or empty: payer limit 2, non-payer limit 3,
				// cooldown 4 hours, reward 1000.
				_runtimeData = new List<int> { 2, 3, 4, 1000};
			}
		}

		private int GetW2EVariant(bool dataRefresh = true) {
			// Always 1, whatever dataRefresh is.
			return 1;
		}

        /// <summary>
        /// Trigger function to play rewarded video ad. This function plays the rewarded ad based on the mediation.
        /// If the mediation doesn't has any any ready to be played, the ad is not surfaced.
        /// </summary>
        /// <param name="onAdWatchSuccessful"> The callback to be invoked After the user watched the ad completely</param>
        /// <param name="onAdWatchCancelled"> The callback to be invoked After the user stopped watching the ad mid way </param>
        ///
        public void PlayRewardedVideo(Action onAdWatchSuccessful, Action onAdWatchCancelled) {
			Debug.Log($"w2e: Ad load switch exp - {_adsLoaded} {_lastAdLoadSwitchVariant}");
			// In variant 1 with no ad loaded, the caller is told the watch succeeded, but nothing
			// is shown, counted or saved.
			if (!_adsLoaded && _lastAdLoadSwitchVariant == 1) {
				onAdWatchSuccessful?.Invoke();
				return;
			}
			// Overwrites any callbacks still pending from an earlier play, so only the latest
			// caller is answered.
			_onAdWatchSuccessful = onAdWatchSuccessful;
			_onAdWatchCancelled = onAdWatchCancelled;
			GameEvents.Log(EVENT_AD_PLAY);
			Track.TrackCounter($"ad_tracking", $"{EXPERIMENT_KEY}", $"view_request", TrackingUtils.GetCurrentScreen(), $"{ConnectionWrapper.IsInternetConnected(false)}");
			_sytezoAdMediation.PlayRewardedVideo();
		}

		private void OnRewardedVideoAdRewarded() {
			Track.TrackCounter($"ad_tracking", $"{EXPERIMENT_KEY}", $"grant_approved", TrackingUtils.GetCurrentScreen(), $"{ConnectionWrapper.IsInternetConnected(false)}");
			_videoWatchCount++;
			var videoLimitKey = GetVideoLimitRuntimeKey();
			// Example with the defaults for a non-payer: the third grant makes the count 3, which
			// is at least 3, so the cooldown becomes now plus 4 × SECOND_IN_HOUR. Later grants
			// reset it again.
			if (_videoWatchCount >= _runtimeData[videoLimitKey]) {
				_coolDownTimestamp = PSUtil.GetCurrentTimestamp() + _runtimeData[KEY_COOLDOWN] * PSUtil.SECOND_IN_HOUR;
			}

			SaveUserData();
			GameEvents.Log(EVENT_AD_COMPLETE);
			// Success runs before the callbacks are cleared. If a close arrives after this, it
			// finds no cancel callback.
			_onAdWatchSuccessful?.Invoke();
			ResetAdWatchCallbacks();
		}

		private void OnRewardedVideoClicked(string obj) {
			Track.TrackCounter($"ad_tracking", $"{EXPERIMENT_KEY}", $"click", TrackingUtils.GetCurrentScreen(), $"{ConnectionWrapper.IsInternetConnected(false)}");
			Debug.Log("Ad clicked");
			GameEvents.Log(EVENT_AD_CLICK);
		}

		private void OnRewardedVideoClosed() {
			Track.TrackCounter($"ad_tracking", $"{EXPERIMENT_KEY}", $"close", TrackingUtils.GetCurrentScreen(), $"{ConnectionWrapper.IsInternetConnected(false)}");
			Debug.Log("Ad closed");
			GameEvents.Log(EVENT_AD_CANCEL);
			_onAdWatchCancelled?.Invoke();
			ResetAdWatchCallbacks();
		}

		private int GetVideoLimitRuntimeKey() {
			// Payers use index 0 (default 2 watches) and non-payers index 1 (default 3).
			return _gameStateManager.GetPayerStatus() ? KEY_VIDEO_LIMIT_PAYER : KEY_VIDEO_LIMIT_NON_PAYER;
		}

		public int GetRewardAmount() {
			return _runtimeData[KEY_REWARD_VALUE];
		}

		/// <summary>
		/// Function to help with tracking the user data in case of events (Eg : Furball).
		/// </summary>
		/// <returns> The current progress of user in terms of video count and cool down remaining </returns>
		public string TrackWatchToEarnProgress() {
			// Remaining cooldown is in the units of PSUtil.GetCurrentTimestamp, clamped at 0. A
			// count of 2 with 3600 left gives "2_3600", and a cleared cooldown of -1 gives "2_0".
			var cooldownTimeRemaining = _coolDownTimestamp - PSUtil.GetCurrentTimestamp();
			if (cooldownTimeRemaining < 0) {
				cooldownTimeRemaining = 0;
			}
			return _videoWatchCount +"_"+ cooldownTimeRemaining;
		}
		
		private void ResetAdWatchCallbacks() {
			_onAdWatchSuccessful = null;
			_onAdWatchCancelled = null;
		}

		private void OnRewardedVideoLoadFailed() {
			Track.TrackCounter($"ad_tracking", $"{EXPERIMENT_KEY}", $"load_fail", TrackingUtils.GetCurrentScreen(), $"{ConnectionWrapper.IsInternetConnected(false)}");
		}

		private void OnRewardedVideoAdOpened() {
		}

		private void OnRewardedVideoLoaded() {
			Debug.Log("w2e: Ad load successful");
			// Only ever set to true here, so once an ad has loaded this instance treats ads as
			// loaded from then on.
			_adsLoaded = true;
			OnAdLoadSuccessful?.Invoke();
			Track.TrackCounter($"ad_tracking", $"{EXPERIMENT_KEY}", $"load", TrackingUtils.GetCurrentScreen(), $"{ConnectionWrapper.IsInternetConnected(false)}");
		}

		public bool IsAdLoaded() {
			return _adsLoaded;
		}

		/// <summary>
		/// Helper function to determine whether a user is eligible to watch the ad or not.
		/// </summary>
		public bool CanWatchVideo() {
			// AreAdsEnabled and AdsUnderCooldown are constants, so the result rests only on
			// connectivity and then on either variant 1 or a loaded ad. The stored cooldown is not
			// consulted.
			if (ConnectionWrapper.IsInternetConnected(false) && AreAdsEnabled() && !AdsUnderCooldown()) {
				if (_lastAdLoadSwitchVariant == 1) {
					return true;
				}
				return _adsLoaded;
			}
			return false;
		}

		public bool AreAdsEnabled() {
			return true;
		}
		
		private bool AdsUnderCooldown() {
			return false;
		}

		private void LoadUserData() {
			// Guard so saved progress is read at most once per instance.
			if (_dataLoaded)
				return;
			_dataLoaded = true;
			_videoWatchCount = PlayerPrefs.GetInt(PLAYER_PREFERENCE_USER_DATA_VIDEO_COUNT, 0);
			_coolDownTimestamp = PlayerPrefs.GetInt(PLAYER_PREFERENCE_USER_DATA_COOLDOWN, -1);
		}

		public void Dispose() {
			// Only the signal-bus registration is removed here.
			_signalBus.Unregister<SignalGamePlayInitializeStarted>(CheckForAdsLoadExperiment);
		}
	}
}
