/*
 * Bridges rewarded video to a native Java class. The constructor registers HandleNativeCallback
 * under a handle name. Outgoing calls go through NativeCallbackHandler.FireBridgeCall. Incoming
 * JSON messages are dispatched by their "handle" string to public Action properties that the
 * watch-to-earn manager subscribes to.
 */
using System;
using common_infra.Unity;
using Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Ads.SYTEZOAds.Mediation {
	public class SytezoAdMediation {
		
		private const string JAVA_CLASS = "in.obsario.common.PSXpromoAds";
		private const string NATIVE_CALLBACK_HANDLE = "PSXpromoAds";

		public Action OnRewardedVideoLoaded { get; set; }
		public Action OnRewardedVideoLoadFailed { get; set; }
		public Action OnRewardedVideoClosed { get; set; }
		public Action<string> OnRewardedVideoClicked { get; set; }
		public Action OnRewardedVideoAdOpened { get; set; }
		public Action OnRewardedVideoAdRewarded { get; set; }

		public SytezoAdMediation() {
			// Registration happens in the constructor, so callbacks can arrive before
			// InitializeSdk is even called.
			NativeCallbackHandler.RegisterForNativeCallback(NATIVE_CALLBACK_HANDLE, HandleNativeCallback);
		}

		public void InitializeSdk() {
			var isTestEnv = true;
			NativeCallbackHandler.FireBridgeCall(JAVA_CLASS, "initialisePSXpromoAds", true, isTestEnv,
				PSUtil.IsLimitTracking(), PSUtil.GetAdvertiserId());
		}
        
		public void PlayRewardedVideo() {
			NativeCallbackHandler.FireBridgeCall(JAVA_CLASS, "showPlacement", true);
		}

		private void HandleNativeCallback(string data) {
			// Expects a payload shaped like {"data":{"handle":"...", ...}}. Fields are read from
			// the inner object.
			var dataObject = JObject.Parse(data)["data"]?.ToObject<JObject>();
			var handleResponse = dataObject["handle"]?.ToObject<string>();
			switch (handleResponse) {
				case "initComplete":
					// Read as bool?, so a missing adsLoaded is treated the same as false and
					// raises load-failed.
					var isAdLoaded = dataObject["adsLoaded"]?.ToObject<bool>();
					if (isAdLoaded is true) {
						OnRewardedVideoLoaded?.Invoke();
					}
					else {
						OnRewardedVideoLoadFailed?.Invoke();
					}

					break;
				case "grantVideoReward":
					OnRewardedVideoAdRewarded?.Invoke();
					break;
				case "closeRewardedVideo":
					OnRewardedVideoClosed?.Invoke();
					break;
				case "redirectToStore":
					// Passes gameIdToRedirectTo through as given, or null if the key is absent.
					var gameId = dataObject["gameIdToRedirectTo"]?.ToObject<string>();
					OnRewardedVideoClicked?.Invoke(gameId);
					break;
				default:
					// Unknown handle strings are only logged and change no state.
					Debug.Log("Invalid handler");
					break;
			}
		}
	}
}
