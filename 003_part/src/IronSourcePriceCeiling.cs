/*
 * Decides when a banner price-ceiling bucket applies to a user and which one. PriceCeilingRuntime
 * parses remote runtime strings and keeps the entry whose variant list holds the user's ironSource
 * variant. IronSourcePriceCeiling listens for banner impressions from construction, but acts only
 * after InitPriceCeilingFeature finds a matching entry. Each banner impression then updates the
 * persisted PriceCeilingUserData: it counts impressions from the eligible day, keeps a window of
 * recent CPMs and sets the eligible and started flags. Once the feature has started, it maps the
 * average CPM onto a configured bucket, which is sent to the mediation and saved.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Defaults apply when no runtime entry matches or a matching entry leaves a field empty: eligible
/// from day 2, 100 counted impressions to start, and a 100-impression CPM window.
/// </summary>
class PriceCeilingRuntimeData
{
    [JsonProperty("eligibleDayNum")]
    public int EligibleDayNum = 2;
    [JsonProperty("minBannerImpsFromEligibleDay")]
    public int MinBannerImpsFromEligibleDay = 100;
    [JsonProperty("lastNumBannerImpsForCPMCalculation")]
    public int LastNumBannerImpsForCpmCalculation = 100;
}
    
/// <summary>
/// Persisted per user as JSON by Save and restored by PopulatePriceCeilingData;
/// BannerCpmPerImpression holds the newest CPM first.
/// </summary>
public class PriceCeilingUserData
{
    [JsonProperty("userDayNum")]
    public int UserDayNum;
    [JsonProperty("isUserEligible")]
    public bool IsUserEligible;
    [JsonProperty("hasFeatureStarted")]
    public bool HasFeatureStarted;
    [JsonProperty("userBannerImpsFromEligibleDay")]
    public int UserBannerImpsFromEligibleDay;
    [JsonProperty("bannerCpmPerImpression")]
    public List<double> BannerCpmPerImpression = new ();
    [JsonProperty("currentCpmBucket")]
    public string CurrentCpmBucket = "";
}

public class PriceCeilingRuntime
{
    /// <summary>
    /// Index of the matching runtime entry, or -1 when none matched; -1 keeps the price-ceiling
    /// feature from initialising.
    /// </summary>
    private int _runtimeID = -1;
    public int RuntimeIdToUse => _runtimeID;
    private readonly PriceCeilingRuntimeData _priceCeilingRuntimeData = new ();
    public int EligibleDayNum => _priceCeilingRuntimeData.EligibleDayNum;
    public int MinBannerImpsFromEligibleDay => _priceCeilingRuntimeData.MinBannerImpsFromEligibleDay;
    public int LastNumBannerImpsForCpmCalculation => _priceCeilingRuntimeData.LastNumBannerImpsForCpmCalculation;
    
    /// <summary>
    /// Each '##'-separated entry is 'variants:eligibleDay:minImps:windowSize', with variants as an
    /// underscore list. With variant 2, '1_2:3:50:20##4:::' matches the first entry and sets
    /// runtime 0, day 3, 50 impressions and a window of 20. Each matching entry overwrites the
    /// previous one, so the last match wins.
    /// </summary>
    public void Init(string runtimeData, int ironSourceVariant)
    {
        if (string.IsNullOrEmpty(runtimeData))
        {
            return;
        }
        try
        {
            var runtimes = runtimeData.Split(new[] { "##" }, StringSplitOptions.None);
            for (var index = 0; index < runtimes.Length; index++)
            {
                var runtime = runtimes[index];
                if (string.IsNullOrEmpty(runtime))
                {
                    // An empty entry is skipped; a short entry stops parsing of all later entries,
                    // not just that one.
                    continue;
                }
                var runtimeParams = runtime.Split(':');
                if (runtimeParams.Length < 4)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(runtimeParams[0]))
                {
                    var abTestList = runtimeParams[0].Split('_')
                        .ToList();
                    if (abTestList.Contains(ironSourceVariant.ToString()))
                    {
                        // With the string built by GetPriceCeilingRuntime, index 0 is the control
                        // runtime and 1 the variant runtime, provided neither contains '##'.
                        _runtimeID = index;
                        if (!string.IsNullOrEmpty(runtimeParams[1]))
                        {
                            _priceCeilingRuntimeData.EligibleDayNum = int.Parse(runtimeParams[1]);
                        }

                        if (!string.IsNullOrEmpty(runtimeParams[2]))
                        {
                            _priceCeilingRuntimeData.MinBannerImpsFromEligibleDay = int.Parse(runtimeParams[2]);
                        }

                        if (!string.IsNullOrEmpty(runtimeParams[3]))
                        {
                            _priceCeilingRuntimeData.LastNumBannerImpsForCpmCalculation = int.Parse(runtimeParams[3]);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(
                new Exception("Error in parsing ironSource price ceiling runtimes " + e.Message));
        }
    }
}

public class IronSourcePriceCeiling
{
    /// <summary>
    /// Gates impression handling and Save; it becomes true only once a runtime entry matches.
    /// </summary>
    private bool _initDone;
    /// <summary>
    /// Kept for ConfigPriceCeilings, which picks the LAT bucket list for DTI LAT users.
    /// </summary>
    private bool _isLatUser;
    
    private readonly IronSourceAdMediation _ironSourceAdMediation;
    private readonly PriceCeilingRuntime _priceCeilingRuntime;
    private readonly IronSourceSegmentConfig _ironSourceSegmentConfig;
    private PriceCeilingUserData _priceCeilingUserData;

    public IronSourcePriceCeiling(IronSourceAdMediation ironSourceAdMediation, IronSourceSegmentConfig ironSourceSegmentConfig)
    {
        _ironSourceAdMediation = ironSourceAdMediation;
        _ironSourceSegmentConfig = ironSourceSegmentConfig;
        _priceCeilingRuntime = new PriceCeilingRuntime();
        _priceCeilingUserData = new PriceCeilingUserData();
        // Impressions arrive from construction on but are ignored until initialisation succeeds.
        _ironSourceAdMediation.onBannerImpressionReceived += HandleOnImpressionReceived;
    }

    ~IronSourcePriceCeiling()
    {
        _ironSourceAdMediation.onBannerImpressionReceived -= HandleOnImpressionReceived;
    }

    public string CurrentPcCpmBucket => _priceCeilingUserData.CurrentCpmBucket;
    
    /// <summary>
    /// Returns early once initialised; until a runtime matches, each call parses the runtime
    /// strings again. The started check below reads the current user data, so
    /// PopulatePriceCeilingData must run first for saved progress to re-enable the feature at
    /// startup.
    /// </summary>
    public void InitPriceCeilingFeature(SegmentConfig? userSegmentConfig, int userCalendarDay, bool isFirstSessionOfDay, bool isLatUser)
    {
        if (_initDone)
        {
            return;
        }
        
        _priceCeilingRuntime.Init(GetPriceCeilingRuntime(isLatUser),_ironSourceSegmentConfig.IronSourceVariant);
        if (AdUtils.FireInternalLog(_ironSourceAdMediation.IronSourceMediationConfig.TestFlag))
        {
            Debug.Log("Mediation: IronSource : Runtime of PriceCeiling EligibleDayNum: " + _priceCeilingRuntime.EligibleDayNum);
            Debug.Log("Mediation: IronSource : Runtime of PriceCeiling MinBannerImpsFromEligibleDay: " + _priceCeilingRuntime.MinBannerImpsFromEligibleDay);
            Debug.Log("Mediation: IronSource : Runtime of PriceCeiling LastNumBannerImpsForCpmCalculation: " + _priceCeilingRuntime.LastNumBannerImpsForCpmCalculation);
            Debug.Log("Mediation: IronSource : Runtime of PriceCeiling RuntimeID: " + _priceCeilingRuntime.RuntimeIdToUse);
        }
        if (_priceCeilingRuntime.RuntimeIdToUse >= 0)
        {
            _initDone = true;
            if (HasPriceCeilingStartedForUser && userSegmentConfig != null)
            {
                // A DTI LAT user with a non-empty LAT list enables the feature; otherwise a
                // non-empty standard list does, for any user.
                if ((AdUtils.GetClient() == (int)IronSourceData.Client.DTI && isLatUser && userSegmentConfig.ConfigPcV2Lat.Count != 0)
                    || userSegmentConfig.ConfigPcV2.Count != 0)
                {
                    IronSourceSegmentConfig.PriceCeilingFeatureEnabled = true;
                }
            }
        }

        // The day number is stored whether or not a runtime matched.
        if (isFirstSessionOfDay)
        {
            UpdatePriceCeilingDailyInfo(userCalendarDay);
        }

        _isLatUser = isLatUser;
    }

    private string GetPriceCeilingRuntime(bool isLatUser)
    {
        // Control and variant strings are joined with '##' so Init sees them as entries 0 and 1;
        // DTI LAT users read the LAT pair.
        return AdUtils.GetClient() == (int)IronSourceData.Client.DTI && isLatUser ? $"{MediationRuntimeWrapper.GetRuntimeString("ampcb_lat_control")}##{MediationRuntimeWrapper.GetRuntimeString("ampcb_lat_var")}" : $"{MediationRuntimeWrapper.GetRuntimeString("ampcb_control")}##{MediationRuntimeWrapper.GetRuntimeString("ampcb_var")}";
    }

    public void PopulatePriceCeilingData(string priceCeilingData)
    {
        if (!string.IsNullOrEmpty(priceCeilingData))
        {
            // Replaces the whole user object; null or empty input keeps the current data.
            _priceCeilingUserData = JsonConvert.DeserializeObject<PriceCeilingUserData>(priceCeilingData)!;
        }
    }

    /// <summary>
    /// Writes the JSON into the segment config's ironSource data and saves it; it does nothing
    /// before initialisation, and any exception is logged, not rethrown.
    /// </summary>
    private void Save()
    {
        if (!_initDone)
        {
            return;
        }

        try
        {
            var ironSourceData = _ironSourceSegmentConfig.GetIronSourceData();
            ironSourceData.PriceCeiling = JsonConvert.SerializeObject(_priceCeilingUserData);
            _ironSourceSegmentConfig.SetIronSourceData(ironSourceData);
            _ironSourceSegmentConfig.Save();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void UpdatePriceCeilingDailyInfo(int calendarDayForUser)
    {
        // Eligibility is not re-evaluated here; that happens on the next banner impression.
        _priceCeilingUserData.UserDayNum = calendarDayForUser;
    }

    private bool IsUserEligibleForPriceCeiling => _priceCeilingUserData.IsUserEligible;
    private bool HasPriceCeilingStartedForUser => IsUserEligibleForPriceCeiling && _priceCeilingUserData.HasFeatureStarted;
    
    private void HandleOnImpressionReceived(string placementType, string revenue)
    {
        if (!_initDone)
        {
            return;
        }
        
        if (placementType == "banner")
        {
            // Revenue per impression is scaled to CPM, for example '0.0025' becomes 2.5.
            var cpmValue = revenue.ParseToDouble(NumberStyles.Any) * 1000;
            UpdateUserBannerImpressionInfo(cpmValue);
        }
    }
    
    private void UpdateUserBannerImpressionInfo(double cpmValue)
    {
        // Impressions are counted once the user's day reaches EligibleDayNum, or at any day after
        // eligibility has been set.
        if (IsUserEligibleForPriceCeiling || _priceCeilingUserData.UserDayNum >= _priceCeilingRuntime.EligibleDayNum)
        {
            _priceCeilingUserData.UserBannerImpsFromEligibleDay += 1;
        }
        // The newest CPM goes first, and anything beyond the window is dropped from the end. With
        // a window of 3 and 3 stored values, the insert makes 4 and RemoveRange(3, 1) drops the
        // oldest; at exactly 3 values the removal count is 0.
        _priceCeilingUserData.BannerCpmPerImpression.Insert(0, cpmValue);
        var lastNumImpressions = _priceCeilingRuntime.LastNumBannerImpsForCpmCalculation;
        if (_priceCeilingUserData.BannerCpmPerImpression.Count >= lastNumImpressions)
        {
            _priceCeilingUserData.BannerCpmPerImpression.RemoveRange(lastNumImpressions, _priceCeilingUserData.BannerCpmPerImpression.Count - lastNumImpressions);            
        }
        // Before the feature starts, each impression re-checks eligibility, which can also set a
        // bucket on that same impression; after it starts, the bucket is recomputed every time.
        if (!_priceCeilingUserData.IsUserEligible || !_priceCeilingUserData.HasFeatureStarted)
        {
            UpdateUserEligibilityForPriceCeiling();
        }
        else
        {
            CalculateCpmBucketForUser();
        }
        // Saved after every impression, whether or not the bucket changed.
        Save();
    }
    
    /// <summary>
    /// Once both flags are true this returns at once, so they never revert here. With the defaults,
    /// from day 2 on, the 100th counted impression starts the feature.
    /// </summary>
    private void UpdateUserEligibilityForPriceCeiling()
    {
        if (_priceCeilingUserData.IsUserEligible && _priceCeilingUserData.HasFeatureStarted)
        {
            return;
        }
        var isDayNumEligible = _priceCeilingUserData.UserDayNum >= _priceCeilingRuntime.EligibleDayNum;
        var isPriceCeilingABeingTested = _priceCeilingRuntime.RuntimeIdToUse >= 0;
        _priceCeilingUserData.IsUserEligible = isDayNumEligible && isPriceCeilingABeingTested;
        var hasImpressionsReached = _priceCeilingUserData.UserBannerImpsFromEligibleDay >=
                                    _priceCeilingRuntime.MinBannerImpsFromEligibleDay;
        _priceCeilingUserData.HasFeatureStarted = _priceCeilingUserData.IsUserEligible && hasImpressionsReached;
        if (_priceCeilingUserData.HasFeatureStarted)
        {
            CalculateCpmBucketForUser();
        }
    }
    
    private void CalculateCpmBucketForUser()
    {
        if (!_priceCeilingUserData.IsUserEligible || !_priceCeilingUserData.HasFeatureStarted)
        {
            return;
        }
        // The window's average CPM is multiplied by 100 before it is compared with the bucket
        // bounds.
        var avgCpm = _priceCeilingUserData.BannerCpmPerImpression.Average() * 100;
        var currentCpmBuckets = ConfigPriceCeilings;
        if (currentCpmBuckets.Count == 0)
        {
            // Config is empty, default bucket
            return;
        }
        // Each bucket's bound is the text before 'to', or before 'plus' for the last entry. The
        // search below assumes the bounds ascend, and its indices match the bucket list only while
        // every bound is non-empty.
        var upperValues = new List<string>();
        for (var i = 0; i < currentCpmBuckets.Count - 1; i++)
        {
            var currentBucketVal = currentCpmBuckets[i].Split(new []{ "to" }, StringSplitOptions.None);
            if(!string.IsNullOrEmpty(currentBucketVal[0]))
                upperValues.Add(currentBucketVal[0]);
        }

        var lastBucketVal = currentCpmBuckets[currentCpmBuckets.Count - 1].Split(new []{ "plus" }, StringSplitOptions.None);
        if(!string.IsNullOrEmpty(lastBucketVal[0]))
            upperValues.Add(lastBucketVal[0]);

        // Binary search for the first bound not below avgCpm; if that bound equals avgCpm the
        // index steps past it. The bucket chosen is therefore the last bound at or below avgCpm.
        // With bounds 0, 100 and 250, a value of 120 picks index 1, 250 picks index 2, and a value
        // under 0 gives -1, which leaves the bucket unchanged.
        var ceilIndex = 0;
        var hi = upperValues.Count;
        while (ceilIndex < hi)
        {
            var mid = ceilIndex + (int)Math.Floor((hi - ceilIndex) / 2.0d);
            if (avgCpm <= upperValues[mid].ParseToDouble(NumberStyles.Any))
            {
                hi = mid;
            }
            else
            {
                ceilIndex = mid + 1;
            }
        }

        if (ceilIndex < upperValues.Count && upperValues[ceilIndex].ParseToDouble(NumberStyles.Any) <= avgCpm)
            ceilIndex++;
        var currentBucketIndex = ceilIndex - 1;
        if (currentBucketIndex == -1)
        {
            return;
        }

        if (currentBucketIndex >= 0 && currentBucketIndex < currentCpmBuckets.Count)
        {
            var bucketToSet = currentCpmBuckets[currentBucketIndex];
            // Only a change of bucket fires tracking, pushes the override and saves, so repeated
            // impressions in the same bucket do nothing here.
            if (bucketToSet != null && _priceCeilingUserData.CurrentCpmBucket != bucketToSet)
            {
                _priceCeilingUserData.CurrentCpmBucket = bucketToSet;

                // With the early-cohort feature on, the new bucket is stored and saved but not
                // sent to the mediation.
                if (!IronSourceSegmentConfig.EarlyCohortFeatureEnabled)
                {
                    IronSourceSegmentConfig.PriceCeilingFeatureEnabled = true;
                    if (_ironSourceAdMediation.IronSourceMediationConfig.TestFlag)
                    {
                        Debug.Log("IronSource : Calculation done for CPM bucket: " + _priceCeilingUserData.CurrentCpmBucket);
                    }

                    // 'R' with the invariant culture gives a round-trip value with '.' as the
                    // decimal separator.
                    var cpmValue = string.Format(CultureInfo.InvariantCulture, "{0:R}", avgCpm);
                    IronSourceAdMediation.FireMediationTracking("banner","price_ceiling_set", _priceCeilingUserData.CurrentCpmBucket, cpmValue);
                    _ironSourceAdMediation.OverridePriceCeilingBucket(_priceCeilingUserData.CurrentCpmBucket);
                    _ironSourceAdMediation.SetSegmentName();
                }
                Save();
            }
        }
    }

    /// <summary>
    /// Without a segment config the list is empty, so no bucket is chosen; DTI LAT users get the
    /// LAT list.
    /// </summary>
    private List<string> ConfigPriceCeilings =>
        _ironSourceSegmentConfig.UserSegmentConfig != null ?
            (AdUtils.GetClient() == (int) IronSourceData.Client.DTI && _isLatUser ?
                _ironSourceSegmentConfig.UserSegmentConfig.ConfigPcV2Lat
                : _ironSourceSegmentConfig.UserSegmentConfig.ConfigPcV2)
            : new List<string>();
}
