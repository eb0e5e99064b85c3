/*
 * Connects the IronSource SDK to the app's mediation layer. SetupConfig must supply the config
 * before InitialiseSDK runs. InitialiseSDK sends session tracking, applies segment and consent
 * settings, starts the enabled ad units and builds wrapper objects, whose events are passed on to
 * static listeners registered through the Set...Listener methods. A rewarded request can be served
 * by a ready interstitial, and flags on the interstitial wrapper then send its clicks, opens, show
 * failures and impression suffixes to the rewarded side. Impression data becomes tracking records,
 * sent to the tracker listener or to MediationTrack depending on UseExternalSetup, and pause or
 * resume emits session tracking with elapsed durations.
 */
using System;
using System.Collections;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

public class IronSourceAdMediation : BaseAdMediation
{
    /// <summary>
    /// Metadata keys that UpdateConsent passes to IronSource.Agent.setMetaData.
    /// </summary>
    private const string KeyDoNotSell = "do_not_sell";
    private const string KeyIsChildDirected = "is_child_directed";

    public IronSourceMediationConfig IronSourceMediationConfig => _ironSourceMediationConfig;

    private IronSourceBannerAd _ironSourceBannerAd;

    private IronSourceInterstitialAd _ironSourceInterstitialAd;

    private IronSourceRewardedAd _ironSourceRewardedAd;

    /// <summary>
    /// The listeners are static, so every instance shares them. _listener and _trackerListener are
    /// called without a null check, so they must be set before InitialiseSDK runs or impression
    /// data arrives. The other listeners are called with ?. and may stay unset.
    /// </summary>
    private static IronSourceListener _listener;

    private static IronSourceTrackerListener _trackerListener;

    private static IronSourceBannerAdListener _bannerAdListener;

    private static IronSourceInterstitialAdListener _interstitialAdListener;

    private static IronSourceRewardedAdListener _rewardedAdListener;

    private IronSourceMediationConfig _ironSourceMediationConfig;

    private IronSourceSegmentConfig _ironSourceSegmentConfig;

    /// <summary>
    /// Segment name taken from IronSourceSegmentConfig during InitialiseSDK; SetSegmentName sends a
    /// segment only when this is non-empty.
    /// </summary>
    private string _segmentOverride = "";

    /// <summary>
    /// One-shot values: each SetSegmentName call adds at most one of them to the segment customs,
    /// checking the early cohort flag first, and clears the one it used.
    /// </summary>
    private string _earlyCohortFlag = "";

    private string _priceCeilingBucket = "";

    public AmazonAdNetwork AmazonAdNetworkObj;

    /// <summary>
    /// Timestamps from AdUtils.GetCurrentTimestamp. Zero means not yet set, which makes
    /// OnApplicationPause report a duration of 0.
    /// </summary>
    private long _sessionStartTime;

    private long _sessionPauseTime;

    /// <summary>
    /// Invoked with the ad unit name and the revenue string, only for banner impressions that
    /// carried plain revenue instead of an encrypted CPM.
    /// </summary>
    public Action<string, string> onBannerImpressionReceived;

    public static void SetMediationListener(IronSourceListener listener)
    {
        _listener = listener;
    }

    public static void SetTrackingListener(IronSourceTrackerListener trackerListener)
    {
        _trackerListener = trackerListener;
    }

    public static void SetBannerAdListener(IronSourceBannerAdListener bannerAdListener)
    {
        _bannerAdListener = bannerAdListener;
    }

    public static void SetInterstitialAdListener(IronSourceInterstitialAdListener interstitialAdListener)
    {
        _interstitialAdListener = interstitialAdListener;
    }

    public static void SetRewardedAdListener(IronSourceRewardedAdListener rewardedAdListener)
    {
        _rewardedAdListener = rewardedAdListener;
    }

    /// <summary>
    /// Subscribes when Unity calls Start. Handling impression data reads _ironSourceMediationConfig
    /// and the ad wrappers, so InitialiseSDK must have run before impressions arrive.
    /// </summary>
    private void Start()
    {
        IronSourceEvents.onImpressionDataReadyEvent += GetImpressionLevelData;
    }

    /// <summary>
    /// Builds one tracking record from an impression, forwards the raw impression to the mediation
    /// listener, and for banners also records a view.
    /// </summary>
    private void GetImpressionLevelData(IronSourceImpressionData obj)
    {
        if (AdUtils.FireInternalLog(_ironSourceMediationConfig.TestFlag))
        {
            Debug.Log("Mediation: IronSource: Getting Impression level data: " + JsonConvert.SerializeObject(obj));
        }

        bool receivedImpressionRevenue = false;
        string impressionRevenue = "0.0";
        string instanceId = obj.instanceId ?? "";
        string instanceName = obj.instanceName ?? "";
        string segmentName = obj.segmentName ?? "";
        string adType = obj.adNetwork + "." + obj.adUnit;
        string customData = obj.auctionId ?? "";
        string encryptedCPM = obj.encryptedCPM ?? "";
        // Revenue stands in for the encrypted CPM only when no encrypted value came with the
        // impression. The "R" format with invariant culture keeps a dot decimal separator, so a
        // revenue of 0.00123 is sent as "0.00123" even on a comma-decimal locale.
        if (string.IsNullOrEmpty(encryptedCPM) && obj.revenue.HasValue)
        {
            receivedImpressionRevenue = true;
            impressionRevenue = string.Format(CultureInfo.InvariantCulture, "{0:R}", obj.revenue);
            encryptedCPM = impressionRevenue;
        }

        // An interstitial shown in place of a rewarded ad gets a suffix on its ad type. It gets
        // ".it.w2e" when chosen by the CPM comparison in ShowRewardedVideoAd and ".w2e" when used
        // as a backfill. For example, "net.interstitial" becomes "net.interstitial.it.w2e".
        string suffix = "";
        if (!string.IsNullOrEmpty(obj.adUnit) && obj.adUnit.Equals("interstitial"))
        {
            if (_ironSourceInterstitialAd.interstitialShownAsRv ||
                _ironSourceInterstitialAd.isInterstitialShownAsRvBackFill)
            {
                if (_ironSourceInterstitialAd.interstitialShownAsRv)
                {
                    suffix += ".it";
                }

                suffix += ".w2e";
                adType += suffix;
            }
        }

        _listener.OnImpressionReceived(obj);
        // The same seven fields go either to the tracker listener or to the MediationTrack
        // counter, depending on UseExternalSetup.
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            _trackerListener.OnSendAdTracking("ironsource_ilrd", instanceId, instanceName,
                segmentName, adType, customData, encryptedCPM);
        }
        else
        {
            Tracking trackData = new Tracking
            {
                K = "ironsource_ilrd",
                P = instanceId,
                C = instanceName,
                O = segmentName,
                F = adType,
                G = customData,
                S = encryptedCPM
            };
            MediationTrack.Instance.TrackCounter(trackData);
        }

        // Only banner impressions lead to view tracking and the revenue callback.
        if (!string.IsNullOrEmpty(obj.adUnit) && obj.adUnit.Equals("banner"))
        {
            CheckAndTriggerBannerAdViewTracking(obj.adUnit, receivedImpressionRevenue, impressionRevenue);
        }
    }

    /// <summary>
    /// Tracks view time minus load time, both read from the banner wrapper, so a banner loaded at
    /// 1000 and viewed at 4500 sends "3500". It then reloads Amazon banner bids when that network
    /// is enabled. Revenue is forwarded only when it came as a plain value, and exceptions from
    /// subscribers are logged so they do not escape the impression handler.
    /// </summary>
    private void CheckAndTriggerBannerAdViewTracking(string adType, bool revenueReceived, string revenue)
    {
        _ironSourceBannerAd.ViewTime = AdUtils.GetCurrentTimestamp();
        long calculatedTime = _ironSourceBannerAd.ViewTime - _ironSourceBannerAd.LoadTime;
        FireMediationTracking("banner", "view", "", "", calculatedTime.ToString());
        if (IronSourceSegmentConfig.AmazonAdNetworkEnabled)
        {
            _ironSourceBannerAd.LoadAmazonBannerBids?.Invoke();
        }

        if (revenueReceived)
        {
            try
            {
                onBannerImpressionReceived?.Invoke(adType, revenue);
            }
            catch (Exception e)
            {
                Debug.LogError("Mediation: IronSource: Error in processing revenue of impression " + e.Message);
            }
        }
    }

    /// <summary>
    /// Sends one "ad_tracking_is" record, mapping p, c, o, f, g and s onto fields P, C, O, F, G and
    /// S. Every argument defaults to empty, so callers pass only the leading ones they need; for
    /// example, the init call sets only C to "init_callback" and F to "success".
    /// </summary>
    public static void FireMediationTracking(string p = "", string c = "", string o = "", string f = "",
        string g = "", string s = "")
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            _trackerListener.OnSendAdTracking("ad_tracking_is", p, c, o, f, g, s);
            return;
        }

        Tracking trackData = new Tracking
        {
            K = "ad_tracking_is",
            P = p,
            C = c,
            O = o,
            F = f,
            G = g,
            S = s
        };
        MediationTrack.Instance.TrackCounter(trackData);
    }

    /// <summary>
    /// Runs only in external setup mode. It resets the session clock used by OnApplicationPause,
    /// then sends two session records: the user calendar day, then "start".
    /// _ironSourceSegmentConfig must already exist.
    /// </summary>
    private void FireSessionTracking()
    {
        if (!MediationHandler.Instance.UseExternalSetup) return;
        _sessionStartTime = AdUtils.GetCurrentTimestamp();
        _sessionPauseTime = 0L;
        Tracking trackData = new Tracking
        {
            K = "session",
            C = _ironSourceSegmentConfig.UserCalendarDay.ToString()
        };
        MediationTrack.Instance.TrackCounter(trackData);
        trackData = new Tracking
        {
            K = "session",
            P = "start"
        };
        MediationTrack.Instance.TrackCounter(trackData);
    }

    /// <summary>
    /// Sends an "app_pause" or "app_resume" session record carrying the duration computed in
    /// OnApplicationPause; it runs only in external setup mode.
    /// </summary>
    private void FireSessionStateChangeTracking(bool onAppPause, long duration)
    {
        if (!MediationHandler.Instance.UseExternalSetup) return;
        string p = onAppPause ? "app_pause" : "app_resume";
        Tracking trackData = new Tracking
        {
            K = "session",
            P = p,
            C = duration.ToString()
        };
        MediationTrack.Instance.TrackCounter(trackData);
    }

    /// <summary>
    /// Order matters here. The segment config is created first because FireSessionTracking and
    /// OverrideSegmentName read it. The override must be stored before SetSegmentName sends it.
    /// Consent, segment, network tracking and user id are all applied before any ad unit init call.
    /// A null session config returns early and leaves the SDK marked uninitialised.
    /// </summary>
    public override void InitialiseSDK(MediationSessionConfig mediationSessionConfig)
    {
        if (mediationSessionConfig == null) return;
        _ironSourceSegmentConfig = new IronSourceSegmentConfig(this, mediationSessionConfig);

        FireSessionTracking();
        OverrideSegmentName(_ironSourceSegmentConfig.TryGetIronSourceSegmentName());
        UpdateConsent(mediationSessionConfig.ConsentGranted);
        SetSegmentName();
        TrackNetworkState();
        IronSource.Agent.setUserId(mediationSessionConfig.UserId);
        // Rewarded and interstitial units start together because ShowRewardedVideoAd may show an
        // interstitial in place of a rewarded ad.
        if (_ironSourceMediationConfig.FullScreenAdsOn)
        {
            IronSource.Agent.init(_ironSourceMediationConfig.appKey, IronSourceAdUnits.REWARDED_VIDEO);
            CreateRewardedObj();
            IronSource.Agent.init(_ironSourceMediationConfig.appKey, IronSourceAdUnits.INTERSTITIAL);
            CreateInterObj();
        }

        if (_ironSourceMediationConfig.BannerAdsOn)
        {
            IronSource.Agent.init(_ironSourceMediationConfig.appKey, IronSourceAdUnits.BANNER);
            CreateBannerObj();
        }

        InitializeAdQualitySDK(_ironSourceMediationConfig.appKey, mediationSessionConfig, true);
        // Set only after the wrappers exist; the banner show, hide and destroy methods return
        // early while it is false.
        IsSdkInitialised = true;
        if (_ironSourceMediationConfig.TestFlag)
        {
            IronSource.Agent.validateIntegration();
            IronSource.Agent.setAdaptersDebug(true);
        }

        // The mediation listener is told about initialisation before the success record is
        // tracked.
        _listener.OnSDKInitialised();
        FireMediationTracking("", "init_callback", "", "success");
    }

    /// <summary>
    /// Each Create method follows the same order: build the wrapper, initialise its unit with an
    /// empty id and its handlers, then subscribe this class's event handlers.
    /// </summary>
    private void CreateRewardedObj()
    {
        _ironSourceRewardedAd = new IronSourceRewardedAd();
        _ironSourceRewardedAd.InitAdUnit("", AdType.Rewarded);
        _ironSourceRewardedAd.InitAdHandlers();
        InitRewardedEvents();
    }

    private void CreateInterObj()
    {
        _ironSourceInterstitialAd = new IronSourceInterstitialAd();
        _ironSourceInterstitialAd.InitAdUnit("", AdType.Interstitial);
        _ironSourceInterstitialAd.InitAdHandlers();
        InitInterstitialEvents();
        // The first interstitial is requested at once through a coroutine; CreateRewardedObj
        // issues no such request.
        StartCoroutine(RequestAdsCoroutine(sendInterstitialRequest: true));
    }

    private void CreateBannerObj()
    {
        _ironSourceBannerAd = new IronSourceBannerAd();
        IronSourceBannerPosition position = _ironSourceMediationConfig.IsBannerOnTop
            ? IronSourceBannerPosition.TOP
            : IronSourceBannerPosition.BOTTOM;
        _ironSourceBannerAd.InitBannerAdUnit("", AdType.Banner, position);
        _ironSourceBannerAd.InitAdHandlers();
        InitBannerEvents();
    }

    /// <summary>
    /// Sends a segment only when an override name was stored. Customs always hold
    /// "experimentVariant", plus at most one of "ecFlag" or "pcBucket". If both values are set, the
    /// first call sends ecFlag and clears it, and a later call sends pcBucket.
    /// </summary>
    public void SetSegmentName()
    {
        string segmentName = "";
        if (!string.IsNullOrEmpty(_segmentOverride))
        {
            segmentName = _segmentOverride;
        }

        if (string.IsNullOrEmpty(segmentName)) return;
        IronSourceSegment segment = new IronSourceSegment();
        var customs = new System.Collections.Generic.Dictionary<string, string>
            { { "experimentVariant", segmentName } };

        if (!string.IsNullOrEmpty(_earlyCohortFlag))
        {
            customs.Add("ecFlag", _earlyCohortFlag);
            _earlyCohortFlag = "";
        }
        else if (!string.IsNullOrEmpty(_priceCeilingBucket))
        {
            customs.Add("pcBucket", _priceCeilingBucket);
            _priceCeilingBucket = "";
        }
        
        segment.customs = customs;
        IronSource.Agent.setSegment(segment);

        if (AdUtils.FireInternalLog(_ironSourceMediationConfig.TestFlag))
        {
            Debug.Log("Mediation: IronSource: Segment properties are : " + customs);
            Debug.Log("Mediation: IronSource: Native Device Info: " + AdUtils.GetVersionCode() + " " +
                      AdUtils.GetClient() + " " + AdUtils.IsTablet());
        }
    }

    /// <summary>
    /// Does nothing unless isAdQualityOn is true, which InitialiseSDK passes. The user id is read
    /// with ?., so a null session config gives a null UserId.
    /// </summary>
    private void InitializeAdQualitySDK(string appKey, MediationSessionConfig mediationSessionConfig,
        bool isAdQualityOn = false)
    {
        if (!isAdQualityOn) return;
        ISAdQualityConfig config = new ISAdQualityConfig
        {
            UserId = mediationSessionConfig?.UserId
        };

        IronSourceAdQuality.Initialize(appKey, config);
    }

    private void OverrideSegmentName(string segmentName)
    {
        _segmentOverride = segmentName;
    }
    
    /// <summary>
    /// Stores the value for the next SetSegmentName call; neither this setter nor
    /// OverridePriceCeilingBucket resends the segment.
    /// </summary>
    public void OverrideEarlyCohortFlag(string earlyCohortFlag)
    {
        _earlyCohortFlag = earlyCohortFlag;
    }

    public void OverridePriceCeilingBucket(string priceCeilingBucket)
    {
        _priceCeilingBucket = priceCeilingBucket;
    }

    private void TrackNetworkState()
    {
        IronSource.Agent.shouldTrackNetworkState(true);
    }

    private void InitBannerEvents()
    {
        _ironSourceBannerAd.OnAdClickedEvent += BannerAdClicked;
        _ironSourceBannerAd.OnAdFailedEvent += BannerAdFailed;
        _ironSourceBannerAd.OnAdLeftApplication += BannerAdLeftApplication;
        _ironSourceBannerAd.OnAdLoadedEvent += BannerAdLoaded;
        _ironSourceBannerAd.OnAdScreenDismissed += BannerAdScreenDismissed;
        _ironSourceBannerAd.OnAdScreenPresented += BannerAdScreenPresented;
        _ironSourceBannerAd.OnAdShownEvent += BannerAdShown;
        _ironSourceBannerAd.OnAdHided += BannerAdHided;
        _ironSourceBannerAd.OnBannerAdRequested += BannerAdRequested;

        // Amazon bid loading is hooked up only if the Amazon network has finished initialising
        // when the banner wrapper is created. AmazonAdNetworkObj must be assigned before that.
        if (AmazonAdNetworkObj.GetInitDone())
        {
            _ironSourceBannerAd.LoadAmazonBannerBids += AmazonAdNetworkObj.LoadAmazonBannerBids;
        }
    }

    private void BannerAdClicked(IronSourceAdInfo adInfo)
    {
        _bannerAdListener?.OnBannerAdClicked(adInfo);
    }

    private void BannerAdFailed(IronSourceError obj)
    {
        _bannerAdListener?.OnBannerAdLoadFailed(obj);
    }

    private void BannerAdLeftApplication(IronSourceAdInfo adInfo)
    {
    }

    private void BannerAdLoaded(IronSourceAdInfo adInfo)
    {
        _bannerAdListener?.OnBannerAdLoaded(adInfo);
    }

    private void BannerAdScreenDismissed(IronSourceAdInfo adInfo)
    {
    }

    private void BannerAdScreenPresented(IronSourceAdInfo adInfo)
    {
    }

    private void BannerAdShown()
    {
    }

    private void BannerAdHided()
    {
    }

    private void BannerAdRequested()
    {
    }

    private void InitInterstitialEvents()
    {
        _ironSourceInterstitialAd.OnInterstitialRequested += InterstitialRequested;
        _ironSourceInterstitialAd.OnInterstitialLoaded += InterstitialLoaded;
        _ironSourceInterstitialAd.OnInterstitialShown += InterstitialShown;
        _ironSourceInterstitialAd.OnInterstitialAdLoadFailed += InterstitialAdLoadFailed;
        _ironSourceInterstitialAd.OnInterstitialDismissed += InterstitialDismissed;
        _ironSourceInterstitialAd.OnInterstitialClicked += InterstitialClicked;
        _ironSourceInterstitialAd.OnInterstitialAdOpened += InterstitialAdOpened;
        _ironSourceInterstitialAd.OnInterstitialAdShowFailed += InterstitialAdShowFailed;
        _ironSourceInterstitialAd.OnInterstitialAdAvailabilityBeforeShow += InterstitialAdAvailabilityBeforeShow;
        _ironSourceInterstitialAd.OnInterstitialViewRequest += InterstitialViewRequest;

        if (AmazonAdNetworkObj.GetInitDone())
        {
            _ironSourceInterstitialAd.LoadAmazonVideoInterstitialBids += AmazonAdNetworkObj.LoadAmazonVideoInterstitialBids;
        }
    }

    private void InterstitialRequested()
    {
    }

    /// <summary>
    /// A loaded interstitial is also reported to the rewarded listener as available, because
    /// ShowRewardedVideoAd can show it as a rewarded ad.
    /// </summary>
    private void InterstitialLoaded(IronSourceAdInfo adInfo)
    {
        if (AdUtils.FireInternalLog(_ironSourceMediationConfig.TestFlag))
        {
            Debug.Log("mediation log: interstitial loaded: " + adInfo.revenue);
        }

        _interstitialAdListener?.OnInterstitialAdReady(adInfo);
        _rewardedAdListener?.OnRewardedVideoAdAvailable(adInfo);
    }

    private void InterstitialShown(IronSourceAdInfo adInfo)
    {
    }

    /// <summary>
    /// A load failure is reported to both listeners, mirroring InterstitialLoaded.
    /// </summary>
    private void InterstitialAdLoadFailed(IronSourceError obj)
    {
        _interstitialAdListener?.OnInterstitialAdLoadFailed(obj);
        _rewardedAdListener?.OnRewardedVideoAdUnavailable();
    }

    /// <summary>
    /// adPlayedAsRewarded chooses the listener. On the rewarded path, the reward is granted before
    /// the close is reported.
    /// </summary>
    private void InterstitialDismissed(IronSourceAdInfo adInfo, bool adPlayedAsRewarded)
    {
        if (adPlayedAsRewarded)
        {
            _rewardedAdListener?.OnGrantRewardForVideo();
            _rewardedAdListener?.OnRewardedVideoAdClosed(adInfo);
        }
        else
        {
            _interstitialAdListener?.OnInterstitialAdClosed(adInfo);
        }
    }

    /// <summary>
    /// The flags set by ShowRewardedVideoAd decide whether a click counts as rewarded or
    /// interstitial; InterstitialAdOpened and InterstitialAdShowFailed route the same way.
    /// </summary>
    private void InterstitialClicked(IronSourceAdInfo adInfo)
    {
        if (_ironSourceInterstitialAd.interstitialShownAsRv ||
            _ironSourceInterstitialAd.isInterstitialShownAsRvBackFill)
        {
            _rewardedAdListener?.OnRewardedVideoAdClicked(adInfo);
        }
        else
        {
            _interstitialAdListener?.OnInterstitialAdClicked(adInfo);
        }
    }

    private void InterstitialAdOpened(IronSourceAdInfo adInfo)
    {
        if (_ironSourceInterstitialAd.interstitialShownAsRv ||
            _ironSourceInterstitialAd.isInterstitialShownAsRvBackFill)
        {
            _rewardedAdListener?.OnRewardedVideoAdOpened(adInfo);
        }
        else
        {
            _interstitialAdListener?.OnInterstitialAdOpened(adInfo);
        }
    }

    private void InterstitialAdShowFailed(IronSourceError error, IronSourceAdInfo adInfo)
    {
        if (_ironSourceInterstitialAd.interstitialShownAsRv ||
            _ironSourceInterstitialAd.isInterstitialShownAsRvBackFill)
        {
            _rewardedAdListener?.OnRewardedVideoAdShowFailed(error, adInfo);
        }
        else
        {
            _interstitialAdListener?.OnInterstitialAdShowFailed(error, adInfo);
        }
    }

    private void InterstitialAdAvailabilityBeforeShow(bool isAvailable)
    {
    }

    private void InterstitialViewRequest()
    {
    }

    private void InitRewardedEvents()
    {
        _ironSourceRewardedAd.OnRewardedVideoClicked += RewardedVideoClicked;
        _ironSourceRewardedAd.OnRewardedVideoAdOpened += RewardedAdOpened;
        _ironSourceRewardedAd.OnRewardedVideoAdRewarded += RewardedVideoAdRewarded;
        _ironSourceRewardedAd.OnRewardedVideoClosedEvent += RewardedVideoClosed;
        _ironSourceRewardedAd.OnRewardedVideoLoaded += RewardedVideoLoaded;
        _ironSourceRewardedAd.OnRewardedVideoAdShowFailed += RewardedVideoShowFailed;
        _ironSourceRewardedAd.OnRewardedVideoLoadFailed += RewardedVideoLoadFailed;
        _ironSourceRewardedAd.OnRewardedAdAvailabilityBeforeShow += RewardedVideoAvailableBeforeShow;
        _ironSourceRewardedAd.OnRewardedAdViewRequest += RewardedAdViewRequest;
    }

    private void RewardedVideoClicked(IronSourcePlacement obj, IronSourceAdInfo adInfo)
    {
        _rewardedAdListener?.OnRewardedVideoAdClicked(adInfo);
    }

    private void RewardedAdOpened(IronSourceAdInfo adInfo)
    {
        _rewardedAdListener?.OnRewardedVideoAdOpened(adInfo);
    }

    private void RewardedVideoAdRewarded(IronSourcePlacement obj, IronSourceAdInfo adInfo)
    {
    }

    /// <summary>
    /// The reward is granted before the close is reported, and only when grantReward is true. The
    /// close is reported either way.
    /// </summary>
    private void RewardedVideoClosed(IronSourceAdInfo adInfo, bool grantReward)
    {
        if (grantReward)
        {
            _rewardedAdListener?.OnGrantRewardForVideo();
        }
        _rewardedAdListener?.OnRewardedVideoAdClosed(adInfo);
    }

    private void RewardedVideoLoaded(IronSourceAdInfo adInfo)
    {
        if (AdUtils.FireInternalLog(_ironSourceMediationConfig.TestFlag))
        {
            Debug.Log("mediation log: rewardedVideo loaded: " + adInfo.revenue);
        }

        _rewardedAdListener?.OnRewardedVideoAdAvailable(adInfo);
    }

    private void RewardedVideoShowFailed(IronSourceError error, IronSourceAdInfo adInfo)
    {
        _rewardedAdListener?.OnRewardedVideoAdShowFailed(error, adInfo);
    }

    private void RewardedVideoLoadFailed()
    {
        _rewardedAdListener?.OnRewardedVideoAdUnavailable();
    }

    private void RewardedVideoAvailableBeforeShow()
    {
    }

    private void RewardedAdViewRequest()
    {
    }

    /// <summary>
    /// On pause, the SDK is paused, the timer is stopped, the duration since session start is sent,
    /// and the pause time is recorded. On resume, the duration since the last pause is sent and the
    /// session start is reset. For example, with start 10000, a pause at 70000 sends 60000, and a
    /// resume at 75000 sends 5000 and sets start to 75000. Math.Abs keeps durations non-negative.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        long durationMillis = 0;
        if (pauseStatus)
        {
            OnAppPause();
            TimeElapsed.StopTimer();
            durationMillis = _sessionStartTime > 0
                ? Math.Abs(AdUtils.GetCurrentTimestamp()-_sessionStartTime)
                : 0;
            _sessionPauseTime = AdUtils.GetCurrentTimestamp();
        }
        else
        {
            OnAppResume();
            TimeElapsed.StartTimer();
            durationMillis = _sessionPauseTime > 0
                ? Math.Abs(AdUtils.GetCurrentTimestamp()-_sessionPauseTime)
                : 0;
            _sessionStartTime = AdUtils.GetCurrentTimestamp();
        }

        FireSessionStateChangeTracking(pauseStatus, durationMillis);
    }

    private void OnAppPause()
    {
        IronSource.Agent.onApplicationPause(true);
    }

    private void OnAppResume()
    {
        IronSource.Agent.onApplicationPause(false);
    }

    /// <summary>
    /// A null config keeps the previous one. The as cast yields null for any other config type.
    /// </summary>
    public override void SetupConfig(BaseMediationConfig config)
    {
        if (config != null)
        {
            _ironSourceMediationConfig = config as IronSourceMediationConfig;
        }
    }

    /// <summary>
    /// do_not_sell is "true" when consent is withheld. The child-directed and UnityAds_coppa values
    /// are always "false".
    /// </summary>
    public override void UpdateConsent(bool consentGranted)
    {
        IronSource.Agent.setConsent(consentGranted);
        IronSource.Agent.setMetaData(KeyDoNotSell, !consentGranted ? "true" : "false");
        IronSource.Agent.setMetaData(KeyIsChildDirected, "false");
        IronSource.Agent.setMetaData("UnityAds_coppa", "false");
    }

    /// <summary>
    /// Issues a non-rewarded interstitial request when asked, then yields once.
    /// </summary>
    private IEnumerator RequestAdsCoroutine(bool sendBannerRequest = false, bool sendInterstitialRequest = false,
        bool sendRewardedRequest = false)
    {
        if (sendInterstitialRequest)
        {
            _ironSourceInterstitialAd.RequestInterstitial(false);
        }

        yield return null;
    }

    /// <summary>
    /// The banner methods do nothing until InitialiseSDK has finished.
    /// </summary>
    public override void ShowBannerAd()
    {
        if (!IsSdkInitialised) return;
        _ironSourceBannerAd.ShowAd();
    }

    public override void HideBannerAd()
    {
        if (!IsSdkInitialised) return;
        _ironSourceBannerAd.HideAd();
    }

    public override void DestroyBannerAd()
    {
        if (!IsSdkInitialised) return;
        _ironSourceBannerAd.DestroyBanner();
    }

    public override bool CanShowInterstitialAd()
    {
        return _ironSourceInterstitialAd.IsAdReadyToBeShown;
    }

    /// <summary>
    /// When no interstitial is ready, this starts a new request and returns false so the caller
    /// knows nothing was shown.
    /// </summary>
    public override bool ShowInterstitialAd()
    {
        if (_ironSourceInterstitialAd.IsAdReadyToBeShown)
        {
            _ironSourceInterstitialAd.ShowAd(false);
            return true;
        }

        _ironSourceInterstitialAd.RequestInterstitial(false);
        return false;
    }

    /// <summary>
    /// Either wrapper being ready counts, matching the interstitial fallback in
    /// ShowRewardedVideoAd.
    /// </summary>
    public override bool CanShowRewardedVideoAd()
    {
        return _ironSourceRewardedAd.IsAdReadyToBeShown || _ironSourceInterstitialAd.IsAdReadyToBeShown;
    }

    /// <summary>
    /// With caching on and both ads ready, the higher CPM wins and ties go to the interstitial. For
    /// example, RV 2.5 against IT 3.0 shows the interstitial with interstitialShownAsRv set.
    /// Otherwise a ready rewarded ad is preferred and a ready interstitial is the backfill. Returns
    /// false only when neither ad is ready.
    /// </summary>
    public override bool ShowRewardedVideoAd()
    {
        if (_ironSourceSegmentConfig.rvCachingEnabled && _ironSourceRewardedAd.IsAdReadyToBeShown && 
            _ironSourceInterstitialAd.IsAdReadyToBeShown)
        {
            if (_ironSourceRewardedAd.Cpm > _ironSourceInterstitialAd.Cpm)
            {
                _ironSourceRewardedAd.ShowAd();
            }
            else
            {
                _ironSourceInterstitialAd.interstitialShownAsRv = true;
                _ironSourceInterstitialAd.ShowAd(true);
            }
            
            if (AdUtils.FireInternalLog(_ironSourceMediationConfig.TestFlag))
            {
                Debug.Log("Mediation: IronSource: Full screen ads CPMs: RV: " + _ironSourceRewardedAd.Cpm + 
                          " IT: " + _ironSourceInterstitialAd.Cpm);
            }
        }
        else if (_ironSourceRewardedAd.IsAdReadyToBeShown)
        {
            _ironSourceRewardedAd.ShowAd();
        }
        else if (_ironSourceInterstitialAd.IsAdReadyToBeShown)
        {
            _ironSourceInterstitialAd.isInterstitialShownAsRvBackFill = true;
            _ironSourceInterstitialAd.ShowAd(true);
        }
        else
        {
            return false;
        }

        return true;
    }
}
