/*
 * A persistent Unity component that owns the single AdListeners and the mediation handle, and
 * exposes itself through a static Instance. Start sets Instance and the listeners and keeps the
 * object across scene loads. Initialise must come later: it registers the listeners with
 * MediationHandler, builds a session config from user, consent, runtime and experiment values, and
 * starts the SDK, which fills _baseAdMediation by reference. The show and availability methods do
 * nothing, or return false, while that handle is still null.
 */
using System.Collections.Generic;
using common_infra.Unity;
using Core;
using UnityEngine;
using System.Globalization;


namespace Ads.AdmonAds.Mediation
{
    public class AdsController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so it is null until this component's first frame. A second instance's
        /// Start would replace it.
        /// </summary>
        public static AdsController Instance;
        private BaseAdMediation _baseAdMediation;
        private AdListeners _adListeners;

        [SerializeField] private AdNetworkConfigScriptableObject scriptableObjectAndroid;
        [SerializeField] private AdNetworkConfigScriptableObject scriptableObjectIOS;
        private AdNetworkConfigScriptableObject _scriptableObject;
        
        private void Start() {
            Instance = this;
            _adListeners = new AdListeners();
            // Keeps Instance and its listeners alive across scene changes so the ad managers keep
            // valid references.
            DontDestroyOnLoad(Instance.gameObject);
        }

        /// <summary>
        /// Any platform other than IPhonePlayer, including the editor, gets the Android config.
        /// </summary>
        private AdNetworkConfigScriptableObject ScriptableObject {
            get {
                if (_scriptableObject == null) {
                    // Returns the config for the running platform, and caches it
                    // after the first access.
                    _scriptableObject = Application.platform == RuntimePlatform.IPhonePlayer
                        ? scriptableObjectIOS
                        : scriptableObjectAndroid;
                }
                return _scriptableObject;
            }
        }

        public void Initialise() {
            InitAdsSDK();
        }

        private void InitAdsSDK() {
            // All five listener roles go to the same object before the SDK starts, so no callback
            // raised during init is lost.
            MediationHandler.SetMediationListener(_adListeners);
            MediationHandler.SetMediationTrackingListener(_adListeners);
            MediationHandler.SetBannerAdListener(_adListeners);
            MediationHandler.SetInterstitialAdListener(_adListeners);
            MediationHandler.SetRewardedAdListener(_adListeners);
            
            // The value sent under "admon_rv_caching" is read from the "admon_w2e_caching"
            // experiment variant.
            var mediationSessionConfig = new MediationSessionConfig {
                UserId = UserWrapper.Instance.UserId,
                UserInstallTimestamp = GetUserInstallTimestamp(),
                ConsentGranted = GetUserConsentStatus(),
                LimitAdTrackingOn = false,
                AppSessionConfig = new AppSessionConfig {
                    Env = "staging",
                    GameKey = "ts",
                    RuntimeData = new Dictionary<string, string> {
                        {"amec", RuntimeWrapper.GetRuntimeString("amec")},
                        {"ampcb_control", RuntimeWrapper.GetRuntimeString("ampcb_control")},
                        {"ampcb_var", RuntimeWrapper.GetRuntimeString("ampcb_var")},
                        {"aapsev", RuntimeWrapper.GetRuntimeString("aapsev")},
                    },
                    ExperimentData = new Dictionary<string, int> {
                        {"admon_is", ExperimentWrapper.Instance.GetChosenVariant("admon_is")},
                        {"admon_rv_caching", ExperimentWrapper.Instance.GetChosenVariant("admon_w2e_caching")}
                    }
                }
            };
            var iSConfig = (BaseMediationConfig)ScriptableObject.IronSourceMediationConfig;
            MediationHandler.InitMediationConfig(mediationSessionConfig);
            // Passed by ref so the mediation layer can assign the handle that every show and
            // availability method checks.
            MediationHandler.InitMediationSDK(ref _baseAdMediation, iSConfig);
        }

        private static long GetUserInstallTimestamp() {
            // If parsing fails, for example on an empty or non-numeric Created value, TryParse
            // leaves 0, so the SDK receives 0 as the install time. "1700000000" parses to
            // 1700000000.
            long.TryParse(UserWrapper.Instance.Created, NumberStyles.Any, CultureInfo.InvariantCulture, out var installTimeStamp);
            return installTimeStamp;
        }
        
        private static bool GetUserConsentStatus() {
            // Consent counts as granted when the user accepted or has not yet chosen (None). Any
            // other status sends false.
            return PSPrivacyHelper.Instance.ConsentStatus == PSPrivacyHelper.ConsentType.Accepted ||
                   PSPrivacyHelper.Instance.ConsentStatus == PSPrivacyHelper.ConsentType.None;
        }
        
        public void UpdateConsentStatus(bool consentStatus) {
            // Like the other methods, this does nothing if called before the
            // SDK sets _baseAdMediation.
            if (_baseAdMediation == null) {
                return;
            }
            _baseAdMediation.UpdateConsent(consentStatus);
        }

        public AdListeners GetAdListenersInstance() {
            return _adListeners;
        }

        public void ShowBannerAd() {
            if (_baseAdMediation == null) {
                return;
            }
            _baseAdMediation.ShowBannerAd();
        }

        public void HideBannerAd() {
            if (_baseAdMediation == null) {
                return;
            }
            _baseAdMediation.HideBannerAd();
        }
        
        public bool IsInterstitialAdAvailable() {
            // The && short-circuits, so a null handle returns false without calling into the SDK.
            return _baseAdMediation != null && _baseAdMediation.CanShowInterstitialAd();
        }
        
        public bool ShowInterstitialAd() {
            // Returns the mediation's own result, which callers may read as "shown".
            return _baseAdMediation != null && _baseAdMediation.ShowInterstitialAd();
        }
        
        public bool IsRewardedAdAvailable() {
            return _baseAdMediation != null && _baseAdMediation.CanShowRewardedVideoAd();
        }
        
        public bool ShowRewardedAd() {
            return _baseAdMediation != null && _baseAdMediation.ShowRewardedVideoAd();
        }
    }
}
