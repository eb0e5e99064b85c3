using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Base of the mediation components. MediationHandler.InitMediationSDK adds one to a GameObject,
/// calls SetupConfig and then InitialiseSDK; the game then calls the consent, banner, interstitial
/// and rewarded methods on it.
/// </summary>
public abstract class BaseAdMediation : MonoBehaviour
{
    /// <summary>
    /// False until the subclass has finished its SDK init; the banner calls do nothing before that.
    /// </summary>
    public bool IsSdkInitialised { get; protected set; }

    /// <summary>
    /// Time the app has spent in the foreground since this component was created; the subclass
    /// stops it on an app pause and starts it again on resume.
    /// </summary>
    protected ElapsedTimer TimeElapsed { get; } = new ElapsedTimer();

    public abstract void InitialiseSDK(MediationSessionConfig mediationSessionConfig);

    public abstract void SetupConfig(BaseMediationConfig config);

    public abstract void UpdateConsent(bool consentGranted);

    public abstract void ShowBannerAd();

    public abstract void HideBannerAd();

    public abstract void DestroyBannerAd();

    public abstract bool CanShowInterstitialAd();

    /// <summary>True when an ad was shown.</summary>
    public abstract bool ShowInterstitialAd();

    public abstract bool CanShowRewardedVideoAd();

    /// <summary>True when an ad was shown.</summary>
    public abstract bool ShowRewardedVideoAd();

    /// <summary>A wall-clock timer that runs from its creation and can be stopped and started again.</summary>
    protected sealed class ElapsedTimer
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public void StartTimer()
        {
            _stopwatch.Start();
        }

        public void StopTimer()
        {
            _stopwatch.Stop();
        }
    }
}
