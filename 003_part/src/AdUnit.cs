/*
 * Base class for one ad slot. It stores the slot's id, ad type, CPM, state flags (fetching, in
 * view, loaded), timing stamps and counters, and declares empty hooks for handler setup, delayed
 * loading, showing and hiding that subclasses override. Callers set values through plain
 * properties, InitAdUnit fills id, type and expiry interval, and IsAdExpired combines the stored
 * load time with that interval.
 */
using UnityEngine;
using System.Collections;

public class AdUnit
{
    private string _id;
    private AdType _adType;
    private double _cpm;


    private bool _isAdFetchInProgress;
    private bool _isAdInView;
    private bool _isAdLoaded;
    private bool _isAdReadyToBeShown;
    private long _adLoadTime;
    private int _adExpireTimeInterval;
    private int _retryAttempt;                  // Number of times internal show attempts have been made
    private long _requestTime;
    private long _loadTime;
    private long _viewTime;
    // Time surroundig feching and viewing ad cycles
    private long _lastLoadTime;
    private long _lastViewTime;

    private int _requestCount;            // Buid up for ad unit impression

    public string ID
    {
        set { _id = value; }
        get { return _id; }
    }
    public AdType ADType
    {
        set { _adType = value; }
        get { return _adType; }
    }
    public double Cpm
    {
        set { _cpm = value; }
        get { return _cpm; }
    }
    public bool IsAdFetchInProgress
    {
        set { _isAdFetchInProgress = value; }
        get { return _isAdFetchInProgress; }
    }
    public bool IsAdInView
    {
        set { _isAdInView = value; }
        get { return _isAdInView; }
    }
    public bool IsAdLoaded
    {
        set { _isAdLoaded = value; }
        get { return _isAdLoaded; }
    }
    /// <summary>
    /// Read-only and virtual, and nothing here assigns _isAdReadyToBeShown, so the base class
    /// reports false unless a subclass overrides this property.
    /// </summary>
    public virtual bool IsAdReadyToBeShown
    {
        get { return _isAdReadyToBeShown; }
    }
    public long ADLoadTime
    {
        set { _adLoadTime = value; }
        get { return _adLoadTime; }
    }
    public int ADExpireTimeInterval
    {
        set { _adExpireTimeInterval = value; }
        get { return _adExpireTimeInterval; }
    }
    public int RetryAttempt
    {
        set { _retryAttempt = value; }
        get { return _retryAttempt; }
    }
    public long RequestTime
    {
        set { _requestTime = value; }
        get { return _requestTime; }
    }
    public long LoadTime
    {
        set { _loadTime = value; }
        get { return _loadTime; }
    }
    public long ViewTime
    {
        set { _viewTime = value; }
        get { return _viewTime; }
    }
    public long LastLoadTime
    {
        set { _lastLoadTime = value; }
        get { return _lastLoadTime; }
    }
    public long LastViewTime
    {
        get { return _lastViewTime; }
        set { _lastViewTime = value; }
    }
    public int RequestCount
    {
        get { return _requestCount; }
        set { _requestCount = value; }
    }
    /// <summary>
    /// The expiry interval defaults to 0 when the caller passes none. Flags, times and counters are
    /// left untouched, so calling this again changes the unit's identity without resetting its
    /// state.
    /// </summary>
    public void InitAdUnit(string id, AdType adType, int adExpireTimeInterval = 0)
    {
        ID = id;
        ADType = adType;
        ADExpireTimeInterval = adExpireTimeInterval;
    }
    public virtual void InitAdHandlers()
    {
    }
    /// <summary>
    /// The base coroutine yields a single null, so a caller running it through StartCoroutine
    /// resumes after one frame without anything being loaded.
    /// </summary>
    public virtual IEnumerator LoadAdAfterDelay(bool withDelay)
    {
        yield return null;
    }
    public virtual void ShowAd()
    {
    }
    public virtual void ShowAd(bool asRewarded)
    {
    }
    public virtual void HideAd()
    {
    }
    /// <summary>
    /// Relies on ADLoadTime being set when an ad loads. The answer comes from
    /// AdUtils.PassesBasicSyncChecks applied to that load time and ADExpireTimeInterval.
    /// </summary>
    public bool IsAdExpired()
    {
        return AdUtils.PassesBasicSyncChecks(_adLoadTime, _adExpireTimeInterval);
    }
}
