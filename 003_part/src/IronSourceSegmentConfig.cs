/*
 * Chooses the ironSource ad configuration for the current user and switches on optional features.
 * The constructor builds helper objects, reads persisted per-user data from "mediationData.dat"
 * and reads experiment variants. It then runs segmentation in a fixed order: pick the
 * SegmentConfig for the variant, fall back to variant 0 when the build is too old, enable the
 * early-cohort, price-ceiling and Amazon bidding features, and set the user type that
 * TryGetIronSourceSegmentName uses. The feature switches are static, shared by every instance, and
 * read by other classes such as the banner ad unit. The companion classes parse runtime strings of
 * eligible variants and send Amazon bids to ironSource.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

public class IronSourceSegmentConfig
{
	private readonly int _userBuildNum;
    private readonly int _userCalendarDay;
    /// <summary>
    /// True when today's cohort day differs from the stored day. It is computed before the
    /// constructor overwrites and saves UserDay.
    /// </summary>
    private readonly bool _isFirstSessionOfDay;
    private readonly bool _isLatUser;

    private int _ironSourceVariant;
    private SegmentConfig _userSegmentConfig;
    private string _ironSourceUserType = "";

    private readonly IronSourceAdMediation _ironSourceAdMediation;
    private readonly IronSourceEarlyCohort _ironSourceEarlyCohortObj;
    private readonly IronSourcePriceCeiling _ironSourcePriceCeilingObj;

    /// <summary>
    /// These are static, so whichever helper sets them affects every reader; none of the shown code
    /// sets them back to false.
    /// </summary>
    private static bool _earlyCohortFeatureEnabled = false;
    private static bool _priceCeilingFeatureEnabled = false;
    private static bool _amazonAdNetworkEnabled = false;
    private static bool _rvCachingEnabled = false;

    private IronSourceData _ironSourceData;

    /// <summary>
    /// The price-ceiling helper is created before Load, which hands it the stored price-ceiling
    /// data. The Amazon object is created before InitFeatures calls into it.
    /// </summary>
    public IronSourceSegmentConfig(IronSourceAdMediation mediation, MediationSessionConfig mediationSessionConfig)
    {
        _ironSourceAdMediation = mediation;

        _ironSourceEarlyCohortObj = new IronSourceEarlyCohort(this);
        _ironSourcePriceCeilingObj = new IronSourcePriceCeiling(_ironSourceAdMediation, this);

        _ironSourceAdMediation.AmazonAdNetworkObj = new AmazonAdNetwork(_ironSourceAdMediation, this, AdUtils.IsTablet());

        // Load has to run before _isFirstSessionOfDay is computed, because that comparison needs
        // the stored UserDay.
        Load();

        _userBuildNum = AdUtils.GetVersionCode();
        _userCalendarDay = AdUtils.GetUserCohort(mediationSessionConfig.UserInstallTimestamp);
        _isFirstSessionOfDay = (_userCalendarDay != _ironSourceData.UserDay);
        _isLatUser = mediationSessionConfig.LimitAdTrackingOn;
        
        _ironSourceVariant = MediationExperimentWrapper.Instance.GetChosenVariant("admon_is");
        // Rewarded-video caching is on only when the "admon_rv_caching" variant equals 1.
        _rvCachingEnabled = MediationExperimentWrapper.Instance.GetChosenVariant("admon_rv_caching") == 1;

        InitializeSegmentationLogic();

        // The day is saved on every start. A second session on the same day then finds a matching
        // UserDay and is not counted as the first session of the day.
        _ironSourceData.UserDay = _userCalendarDay;
        Save(); //always save updated day to disk
    }

    public IronSourceData GetIronSourceData()
    {
        return _ironSourceData;
    }

    public void SetIronSourceData(IronSourceData ironSourceData)
    {
        _ironSourceData = ironSourceData;
    }

    /// <summary>
    /// Starts from a fresh IronSourceData, so a missing or empty file or a parse error still leaves
    /// a usable object. Exceptions are logged, not rethrown. If deserializing succeeds but
    /// PopulatePriceCeilingData throws, the deserialized data is kept.
    /// </summary>
    private void Load()
    {
        try
        {
            _ironSourceData = new IronSourceData();
            string userDataText = AdUtils.LoadTextFromFile("mediationData.dat");
            if (!string.IsNullOrEmpty(userDataText))
            {
                _ironSourceData = JsonConvert.DeserializeObject<IronSourceData>(userDataText);
                _ironSourcePriceCeilingObj.PopulatePriceCeilingData(_ironSourceData.PriceCeiling);
            }
            if (AdUtils.FireInternalLog(_ironSourceAdMediation.IronSourceMediationConfig.TestFlag))
                Debug.Log($"Mediation: IronSource : Stored user data: {userDataText}");
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Mediation: IronSource: Error in reading the IronSource Segment User data " + e.Message));
        }
    }

    /// <summary>
    /// Overwrites the file with the full JSON of the current data.
    /// </summary>
    public void Save()
    {
        string jsonText = JsonConvert.SerializeObject(_ironSourceData);
        AdUtils.WriteTextToFile("mediationData.dat", jsonText);
        if (AdUtils.FireInternalLog(_ironSourceAdMediation.IronSourceMediationConfig.TestFlag))
            Debug.Log($"Mediation: IronSource : Storing user data: {jsonText}");
    }

    public int IronSourceVariant
    {
        get => _ironSourceVariant;
    }

    public SegmentConfig UserSegmentConfig
    {
        get => _userSegmentConfig;
    }

    public int UserCalendarDay
    {
        get => _userCalendarDay;
    }

    public static bool EarlyCohortFeatureEnabled
    {
        get => _earlyCohortFeatureEnabled;
        set => _earlyCohortFeatureEnabled = value;
    }

    public static bool PriceCeilingFeatureEnabled
    {
        set => _priceCeilingFeatureEnabled = value;
    }

    public static bool AmazonAdNetworkEnabled
    {
        get => _amazonAdNetworkEnabled;
        set => _amazonAdNetworkEnabled = value;
    }

    public bool rvCachingEnabled => _rvCachingEnabled;

    /// <summary>
    /// The order matters: the build check reads the chosen config's BuildNum, the features read the
    /// final config, and the user type reads the feature flags those features set.
    /// </summary>
    private void InitializeSegmentationLogic()
    {
        SetMediationConfigForUser();
        CheckMinBuildAndUpdateUserVariant();
        InitFeatures();
        UpdateIronSourceUserType();
    }

    private void SetMediationConfigForUser()
    {
        _userSegmentConfig = SegmentConfig.GetIronSourceAdConfig(AdUtils.GetClient(), _ironSourceVariant);
        if (AdUtils.FireInternalLog(_ironSourceAdMediation.IronSourceMediationConfig.TestFlag))
            Debug.Log("Mediation: IronSource: SetMediationConfigForUser: " + JsonConvert.SerializeObject(_userSegmentConfig));
    }

    /// <summary>
    /// Falls back to variant 0 when the build number is unknown (0), or when it is below a positive
    /// minimum BuildNum. For example, build 40 with a config minimum of 45 resets the variant to 0
    /// and reloads the config for variant 0. A minimum of 0, or no config, means no limit applies.
    /// </summary>
    private void CheckMinBuildAndUpdateUserVariant()
    {
        bool shouldMigrateToDefault = false;
        if (_userBuildNum == 0 || (_userSegmentConfig != null &&
                                   _userSegmentConfig.BuildNum > 0 &&
                                   _userBuildNum < _userSegmentConfig.BuildNum))
        {
            _ironSourceVariant = 0;
            shouldMigrateToDefault = true;
        }

        if (shouldMigrateToDefault)
        {
            SetMediationConfigForUser();
        }

        if (AdUtils.FireInternalLog(_ironSourceAdMediation.IronSourceMediationConfig.TestFlag))
            Debug.Log($"Mediation: IronSource: CheckMinBuildAndUpdateUserVariant: IronSource A/B Variant {_ironSourceVariant.ToString()}");
    }

    private void InitFeatures()
    {
        _ironSourceEarlyCohortObj.InitEarlyCohortFeature(_userSegmentConfig, _userCalendarDay);
        _ironSourcePriceCeilingObj.InitPriceCeilingFeature(_userSegmentConfig, _userCalendarDay, _isFirstSessionOfDay, _isLatUser);
        _ironSourceAdMediation.AmazonAdNetworkObj.InitAmazonAdNetworkSDK();
    }

    /// <summary>
    /// Early cohort takes precedence over price ceiling, and only one override is applied.
    /// ConfigEc[0] exists when IronSourceEarlyCohort enabled the flag, since that check requires a
    /// non-empty ConfigEc.
    /// </summary>
    private void UpdateIronSourceUserType()
    {
        if (_userSegmentConfig != null && _earlyCohortFeatureEnabled)
        {
            _ironSourceAdMediation.OverrideEarlyCohortFlag(_userSegmentConfig.ConfigEc[0]);
        }
        else if (_userSegmentConfig != null && _priceCeilingFeatureEnabled)
        {
            _ironSourceAdMediation.OverridePriceCeilingBucket(_ironSourcePriceCeilingObj.CurrentPcCpmBucket);
        }

        // The check runs against the config already reloaded for variant 0. The user becomes "bd"
        // only if their build is still below that config's minimum; otherwise they are "d".
        if (_ironSourceVariant == 0 && _userSegmentConfig != null && _userSegmentConfig.BuildNum > 0 &&
            _userBuildNum < _userSegmentConfig.BuildNum)
        {
            _ironSourceUserType = "bd";
            return;
        }

        _ironSourceUserType = "d";
    }

    /// <summary>
    /// With no config, the user gets "control" and type "d". A "bd" user gets the first entry of
    /// BaseDefaultConfig when it has one. Anyone else, or a "bd" user with an empty list, falls to
    /// the first DefaultConfig entry and becomes "d". The result is null when that list is also
    /// empty.
    /// </summary>
    public string TryGetIronSourceSegmentName()
    {
        if (_userSegmentConfig == null)
        {
            _ironSourceUserType = "d";
            return "control";
        }

        var segmentConfig = new List<string>();

        if (_ironSourceUserType =="bd")
        {
            segmentConfig = _userSegmentConfig.BaseDefaultConfig;
        }

        var segmentName = CheckAndGetValidSegmentName(segmentConfig);
        if (segmentName != null)
        {
            return segmentName;
        }

        _ironSourceUserType = "d";
        segmentName = CheckAndGetValidSegmentName(_userSegmentConfig.DefaultConfig);
        return segmentName;
    }

    /// <summary>
    /// Returns null for a null or empty list, so callers can fall through to the next list.
    /// </summary>
    private string CheckAndGetValidSegmentName(List<string> config)
    {
        return _userSegmentConfig != null && config != null && config.Count > 0 ? config[0] : null;
    }
}

/// <summary>
/// The defaults are an eligible list of {-1} and a cohort window of 7. They stay in place whenever
/// the runtime string is absent or cannot be parsed.
/// </summary>
class EarlyCohortRuntimeData
{
    [JsonProperty("eligibleVariants")] public List<int> EligibleVariants;
    [JsonProperty("cohortDiff")] public int CohortDiff;

    public EarlyCohortRuntimeData()
    {
        EligibleVariants = new List<int>() { -1 };
        CohortDiff = 7;
    }
}
public class EarlyCohortRuntime
{
    private readonly EarlyCohortRuntimeData _earlyCohortRuntimeData = new EarlyCohortRuntimeData();

    /// <summary>
    /// The expected format is "variants:days", with variants separated by '_'. For example,
    /// "0_2:14" gives [0, 2] and 14. A string without ':' is ignored, and an empty part keeps its
    /// default. The parts are applied in order, so "1:x" sets the variants to [1], then fails on
    /// the days and keeps 7.
    /// </summary>
    public void Init(string runtimeData)
    {
        if (string.IsNullOrEmpty(runtimeData))
            return;
        try
        {
            string[] runtimeDataArray = runtimeData.Split(':');
            if (runtimeDataArray.Length < 2)
                return;

            if (!string.IsNullOrEmpty(runtimeDataArray[0]))
                _earlyCohortRuntimeData.EligibleVariants =
                    runtimeDataArray[0].Split('_').Select(int.Parse).ToList();
            if (!string.IsNullOrEmpty(runtimeDataArray[1]))
                _earlyCohortRuntimeData.CohortDiff = int.Parse(runtimeDataArray[1]);
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Error in parsing ironSource early cohort runtimes " + e.Message));
        }
    }

    public int CohortDiffForUser
    {
        get => _earlyCohortRuntimeData.CohortDiff;
    }

    public List<int> EligibleVariants
    {
        get => _earlyCohortRuntimeData.EligibleVariants;
    }
}
public class IronSourceEarlyCohort
{
    private readonly IronSourceSegmentConfig _ironSourceSegmentConfig;
    private readonly EarlyCohortRuntime _earlyCohortRuntime;

    public IronSourceEarlyCohort(IronSourceSegmentConfig ironSourceSegmentConfig)
    {
        _ironSourceSegmentConfig = ironSourceSegmentConfig;
        _earlyCohortRuntime =new EarlyCohortRuntime();
    }

    /// <summary>
    /// Enabled only when the variant is listed, the config has early-cohort entries, and the
    /// calendar day is at most the window. For example, with a window of 7, day 5 qualifies and day
    /// 8 does not. This method only ever sets the flag to true.
    /// </summary>
    public void InitEarlyCohortFeature(SegmentConfig userSegmentConfig, int userCalendarDay)
    {
        _earlyCohortRuntime.Init(GetEarlyCohortRuntime());
        if (_earlyCohortRuntime.EligibleVariants.Contains(_ironSourceSegmentConfig.IronSourceVariant) &&
            userSegmentConfig != null && userSegmentConfig.ConfigEc.Count != 0 &&
            userCalendarDay <= _earlyCohortRuntime.CohortDiffForUser)
        {
            IronSourceSegmentConfig.EarlyCohortFeatureEnabled = true;
        }
    }

    private string GetEarlyCohortRuntime()
    {
        return MediationRuntimeWrapper.GetRuntimeString("amec");
    }
}
class AmazonAdNetworkRuntimeData
{
    [JsonProperty("eligibleVariants")]
    public List<int> EligibleVariants;

    public AmazonAdNetworkRuntimeData()
    {
        EligibleVariants = new List<int>() { -1 };
    }
}
class AmazonAdNetworkRuntime
{
    private readonly AmazonAdNetworkRuntimeData _amazonAdNetworkRuntimeData = new AmazonAdNetworkRuntimeData();

    /// <summary>
    /// The whole string is a '_'-separated variant list, for example "1_3" gives [1, 3]. Any bad
    /// number leaves the default {-1}.
    /// </summary>
    public void Init(string runtimeData)
    {
        if (string.IsNullOrEmpty(runtimeData))
        {
            return;
        }

        try
        {
            _amazonAdNetworkRuntimeData.EligibleVariants =
                runtimeData.Split('_').Select(int.Parse).ToList();
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Mediation: IronSource: Error in parsing IronSource APS runtimes " + e.Message));
        }
    }

    public List<int> EligibleVariants
    {
        get => _amazonAdNetworkRuntimeData.EligibleVariants;
    }
}

public class AmazonAdNetwork
{
    private AmazonAdNetworkBanner _amazonAdNetworkBannerObj;
    private AmazonAdNetworkVideoInterstitial _amazonAdNetworkVideoInterstitialObj;
    private readonly IronSourceAdMediation _ironSourceAdMediation;
    private readonly IronSourceSegmentConfig _ironSourceSegmentConfig;
    private bool _isInitDone;

    private readonly AmazonAdNetworkRuntime _amazonAdNetworkRuntime=new AmazonAdNetworkRuntime();
    private readonly bool _isTablet;

    private readonly string _amazonApiKey;
    private readonly string _amazonBannerSlotId;
    private readonly string _amazonVideoInterstitialSlotId;

    public Action LoadAmazonBannerBids;
    public Action LoadAmazonVideoInterstitialBids;

    /// <summary>
    /// Removes the handlers that InitAmazonAdNetworkSDK adds at its end.
    /// </summary>
    ~AmazonAdNetwork()
    {
        LoadAmazonBannerBids -= LoadBannerAd;
        LoadAmazonVideoInterstitialBids -= LoadInterstitialAd;
    }

    public AmazonAdNetwork(IronSourceAdMediation ironSourceAdMediation, IronSourceSegmentConfig ironSourceSegmentConfig, bool isTablet)
    {
        _ironSourceAdMediation = ironSourceAdMediation;
        _ironSourceSegmentConfig = ironSourceSegmentConfig;
        _isTablet = isTablet;

        _amazonApiKey = _ironSourceAdMediation.IronSourceMediationConfig.amazonAppKey;
        _amazonBannerSlotId = _isTablet ? _ironSourceAdMediation.IronSourceMediationConfig.amazonBannerTabletSlotId : _ironSourceAdMediation.IronSourceMediationConfig.amazonBannerMobileSlotId;
        _amazonVideoInterstitialSlotId = _ironSourceAdMediation.IronSourceMediationConfig.amazonVideoInterstitialSlotId;
    }

    /// <summary>
    /// _isInitDone is set only after the SDK is initialized. The early returns for a missing key or
    /// an ineligible variant therefore leave later calls free to try again. Because the enabled
    /// flag is static, a value of true set from anywhere also leads to SDK initialization here.
    /// </summary>
    public void InitAmazonAdNetworkSDK()
    {
        if (_isInitDone)
        {
            return;
        }

        if (string.IsNullOrEmpty(_amazonApiKey))
        {
            return;
        }
        _amazonAdNetworkRuntime.Init(GetApsRuntimes());
        if (_amazonAdNetworkRuntime.EligibleVariants.Contains(_ironSourceSegmentConfig.IronSourceVariant))
        {
            IronSourceSegmentConfig.AmazonAdNetworkEnabled = true;
        }

        if (!IronSourceSegmentConfig.AmazonAdNetworkEnabled)
            return;

        AmazonAds.Amazon.Initialize(_amazonApiKey);
        AmazonAds.Amazon.SetMRAIDSupportedVersions(new string[] { "1.0", "2.0", "3.0" });
        AmazonAds.Amazon.SetMRAIDPolicy(AmazonAds.Amazon.MRAIDPolicy.CUSTOM);
        AmazonAds.Amazon.SetAdNetworkInfo(new AmazonAds.AdNetworkInfo(AmazonAds.DTBAdNetwork.IRON_SOURCE));

        // This is set before EnableApsTestMode, which returns early unless _isInitDone is true.
        _isInitDone = true;

        IronSourceAdMediation.FireMediationTracking("amazon", "init", "", "", "", "");
        if (_ironSourceAdMediation.IronSourceMediationConfig.TestFlag)
        {
            EnableApsTestMode();
        }

        _amazonAdNetworkBannerObj = new AmazonAdNetworkBanner(_amazonBannerSlotId, _ironSourceAdMediation, _isTablet);
        _amazonAdNetworkVideoInterstitialObj =
            new AmazonAdNetworkVideoInterstitial(_amazonVideoInterstitialSlotId, _ironSourceAdMediation);

        // The actions get handlers only after the banner and interstitial helpers exist.
        LoadAmazonBannerBids += LoadBannerAd;
        LoadAmazonVideoInterstitialBids += LoadInterstitialAd;

    }

    private string GetApsRuntimes()
    {
        return MediationRuntimeWrapper.GetRuntimeString("aapsev");
    }

    private void EnableApsTestMode()
    {
        if (!_isInitDone || !AmazonAds.Amazon.IsInitialized())
        {
            return;
        }

        AmazonAds.Amazon.EnableTesting(true);
        AmazonAds.Amazon.EnableLogging(true);

    }

    public bool GetInitDone()
    {
        return _isInitDone;
    }

    /// <summary>
    /// BannerAdsOn is read at call time, so turning it off stops later banner bids.
    /// </summary>
    private void LoadBannerAd()
    {
        if (!_ironSourceAdMediation.IronSourceMediationConfig.BannerAdsOn)
        {
            return;
        }
        _amazonAdNetworkBannerObj.LoadAmazonBannerBids();
    }

    private void LoadInterstitialAd()
    {
        if (!_ironSourceAdMediation.IronSourceMediationConfig.FullScreenAdsOn)
        {
            return;
        }
        _amazonAdNetworkVideoInterstitialObj.LoadAmazonVideoInterstitialBids();
    }
}

public class AmazonAdNetworkBanner
{
    private readonly IronSourceAdMediation _ironSourceAdMediation;
    private readonly bool _isInitDone;

    private readonly string _amazonBannerSlotId;
    /// <summary>
    /// Phone banner size; the constructor switches tablets to 728x90.
    /// </summary>
    private readonly int _width = 320;
    private readonly int _height = 50;

    public AmazonAdNetworkBanner(string amazonBannerSlotId, IronSourceAdMediation ironSourceAdMediation, bool isTablet)
    {
        _isInitDone = true;

        _amazonBannerSlotId = amazonBannerSlotId;
        _ironSourceAdMediation = ironSourceAdMediation;
        if (isTablet)
        {
            _width = 728;
            _height = 90;
        }
    }

    /// <summary>
    /// Skipped when the SDK is not initialized or the slot id is empty. On success, the bid's
    /// network data goes to ironSource under the APS network key. A failure is only logged and
    /// tracked. Both handlers are attached before LoadAd so neither response is missed.
    /// </summary>
    public void LoadAmazonBannerBids()
    {
        if (!_isInitDone || !AmazonAds.Amazon.IsInitialized())
        {
            return;
        }

        if (string.IsNullOrEmpty(_amazonBannerSlotId))
        {
            return;
        }

        var adRequest = new AmazonAds.APSBannerAdRequest(_width, _height, _amazonBannerSlotId);
        IronSourceAdMediation.FireMediationTracking("amazon", "banner", "bid_requested", "", "", "");
        adRequest.onFailedWithError += delegate (AmazonAds.AdError adError)
        {
            if (_ironSourceAdMediation.IronSourceMediationConfig.TestFlag)
            {
                Debug.Log("IronSource log: amazon: banner: bids fail");
            }

            IronSourceAdMediation.FireMediationTracking("amazon", "banner",
                "bid_response", "fail", "", "");
        };
        adRequest.onSuccess += delegate (AmazonAds.AdResponse adResponse)
        {
            if (_ironSourceAdMediation.IronSourceMediationConfig.TestFlag)
            {
                Debug.Log("IronSource log: amazon: banner: bids success");
            }
            IronSource.Agent.setNetworkData(AmazonAds.APSMediationUtils.APS_IRON_SOURCE_NETWORK_KEY, AmazonAds.APSMediationUtils.GetBannerNetworkData(_amazonBannerSlotId, adResponse));
            IronSourceAdMediation.FireMediationTracking("amazon", "banner",
                "bid_response", "success", "", "");
        };
        adRequest.LoadAd();
    }
}

public class AmazonAdNetworkVideoInterstitial
{
    private readonly IronSourceAdMediation _ironSourceAdMediation;
    private readonly bool _isInitDone;

    private readonly string _amazonVideoInterstitialSlotId;

    public AmazonAdNetworkVideoInterstitial(string amazonVideoInterstitialSlotId, IronSourceAdMediation ironSourceAdMediation)
    {
        _isInitDone = true;

        _amazonVideoInterstitialSlotId = amazonVideoInterstitialSlotId;
        _ironSourceAdMediation = ironSourceAdMediation;
    }

    public void LoadAmazonVideoInterstitialBids()
    {
        if (!_isInitDone || !AmazonAds.Amazon.IsInitialized())
        {
            return;
        }

        if (string.IsNullOrEmpty(_amazonVideoInterstitialSlotId))
        {
            return;
        }

        // The video bid uses a fixed 320x480 size whatever the device.
        var adRequest = new AmazonAds.APSVideoAdRequest(320, 480, _amazonVideoInterstitialSlotId);
        IronSourceAdMediation.FireMediationTracking("amazon", "interstitial",
            "bid_requested", "", "", "");
        adRequest.onFailedWithError += delegate (AmazonAds.AdError adError)
        {
            if (_ironSourceAdMediation.IronSourceMediationConfig.TestFlag)
            {
                Debug.Log("IronSource log: amazon: interstitial: bids fail");
            }
            IronSourceAdMediation.FireMediationTracking("amazon", "interstitial",
                "bid_response", "fail", "", "");
        };
        adRequest.onSuccess += delegate (AmazonAds.AdResponse adResponse)
        {
            if (_ironSourceAdMediation.IronSourceMediationConfig.TestFlag)
            {
                Debug.Log("IronSource log: amazon: interstitial: bids success");
            }
            IronSource.Agent.setNetworkData(AmazonAds.APSMediationUtils.APS_IRON_SOURCE_NETWORK_KEY, AmazonAds.APSMediationUtils.GetInterstitialNetworkData(_amazonVideoInterstitialSlotId, adResponse));
            IronSourceAdMediation.FireMediationTracking("amazon", "interstitial",
                "bid_response", "success", "", "");
        };
        adRequest.LoadAd();
    }
}
