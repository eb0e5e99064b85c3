using System;
using System.Collections;
using System.Threading;
using UnityEngine;

/// <summary>
/// Entry point of the mediation library. The game sets its listeners, passes its session with
/// InitMediationConfig and then gets the mediation component from InitMediationSDK. Without the
/// external setup, the runtime and experiment values come from the session's AppSessionConfig.
/// </summary>
public class MediationHandler
{
    private static MediationHandler _instance;

    /// <summary>Captured on the main thread by the Init calls; null until one has run.</summary>
    private static SynchronizationContext _mainThreadContext;

    private static MediationSessionConfig _mediationSessionConfig;

    /// <summary>The component made by InitMediationSDK; coroutines from RunOnMainThread run on it.</summary>
    private static BaseAdMediation _adMediation;

    public static MediationHandler Instance
    {
        get { return _instance ?? (_instance = new MediationHandler()); }
    }

    /// <summary>
    /// The stored ad config. MediationConfig stays null until a downloaded config has been saved.
    /// </summary>
    public static MediationHandlerData Data { get; private set; } = new MediationHandlerData();

    /// <summary>
    /// True when the library runs its own user, tracking, runtime and experiment setup instead of
    /// taking the values from the game's session; off unless that setup turns it on.
    /// </summary>
    public bool UseExternalSetup { get; set; }

    public string UserId { get; private set; }

    public string UserCountry { get; private set; }

    /// <summary>An empty config until InitMediationConfig passes the session's one.</summary>
    public AppSessionConfig AppSessionConfigInstance { get; private set; } = new AppSessionConfig();

    public static void SetMediationListener(IronSourceListener listener)
    {
        IronSourceAdMediation.SetMediationListener(listener);
    }

    public static void SetMediationTrackingListener(IronSourceTrackerListener trackerListener)
    {
        IronSourceAdMediation.SetTrackingListener(trackerListener);
    }

    public static void SetBannerAdListener(IronSourceBannerAdListener bannerAdListener)
    {
        IronSourceAdMediation.SetBannerAdListener(bannerAdListener);
    }

    public static void SetInterstitialAdListener(IronSourceInterstitialAdListener interstitialAdListener)
    {
        IronSourceAdMediation.SetInterstitialAdListener(interstitialAdListener);
    }

    public static void SetRewardedAdListener(IronSourceRewardedAdListener rewardedAdListener)
    {
        IronSourceAdMediation.SetRewardedAdListener(rewardedAdListener);
    }

    /// <summary>
    /// Takes the session: user id, country and the app config (the current one is kept when the
    /// session has none). Then loads the stored ad config; when there is none or it is older than
    /// the fetch interval, a new one is downloaded in the background and stored, so a download
    /// that finishes after InitMediationSDK is used from the next session on.
    /// </summary>
    public static void InitMediationConfig(MediationSessionConfig mediationSessionConfig)
    {
        CaptureMainThread();
        _mediationSessionConfig = mediationSessionConfig;
        if (mediationSessionConfig == null)
        {
            return;
        }

        Instance.UserId = mediationSessionConfig.UserId;
        Instance.UserCountry = mediationSessionConfig.Country;
        if (mediationSessionConfig.AppSessionConfig != null)
        {
            Instance.AppSessionConfigInstance = mediationSessionConfig.AppSessionConfig;
        }

        LoadMediationConfig();
    }

    /// <summary>
    /// Creates the mediation component the config's MediationProvider names, on a new GameObject
    /// kept across scene loads, hands it the config, returns it through baseAdMediation and starts
    /// its SDK with the session from InitMediationConfig. A null config or a provider without a
    /// mediation leaves baseAdMediation as it was.
    /// </summary>
    public static void InitMediationSDK(ref BaseAdMediation baseAdMediation, BaseMediationConfig config)
    {
        CaptureMainThread();
        if (config == null || config.MediationProvider != MediationName.IronSource)
        {
            Debug.LogWarning("Mediation: no mediation for provider " + config?.MediationProvider);
            return;
        }

        GameObject mediationObject = new GameObject(nameof(IronSourceAdMediation));
        UnityEngine.Object.DontDestroyOnLoad(mediationObject);
        BaseAdMediation adMediation = mediationObject.AddComponent<IronSourceAdMediation>();
        adMediation.SetupConfig(config);
        // Set before the SDK starts, because the init already requests an ad through RunOnMainThread.
        _adMediation = adMediation;
        baseAdMediation = adMediation;
        adMediation.InitialiseSDK(_mediationSessionConfig);
    }

    /// <summary>
    /// Runs the action on the main thread: at once when called there, or when no main thread has
    /// been seen yet; otherwise it is posted to the main thread and runs on a coming frame.
    /// </summary>
    public static void RunOnMainThread(Action action)
    {
        SynchronizationContext mainThreadContext = _mainThreadContext;
        if (mainThreadContext == null || SynchronizationContext.Current == mainThreadContext)
        {
            action();
            return;
        }

        mainThreadContext.Post(state => action(), null);
    }

    /// <summary>
    /// Starts the coroutine on the mediation component, from the main thread. Without a live
    /// mediation component it is dropped with a warning.
    /// </summary>
    public static void RunOnMainThread(IEnumerator routine)
    {
        RunOnMainThread(() =>
        {
            if (_adMediation == null)
            {
                Debug.LogWarning("Mediation: no mediation object to run a coroutine on");
                return;
            }

            _adMediation.StartCoroutine(routine);
        });
    }

    private static void CaptureMainThread()
    {
        if (SynchronizationContext.Current != null)
        {
            _mainThreadContext = SynchronizationContext.Current;
        }
    }

    private static void LoadMediationConfig()
    {
        MediationHandlerData data = new MediationHandlerData();
        MediationHandlerData.LoadFromString(ref data,
            AdUtils.LoadTextFromFile(MediationConstants.MEDIATION_HANDLER_DATA_FILE_NAME));
        // An empty file parses to null.
        Data = data ?? new MediationHandlerData();

        MediationConfig storedConfig = Data.MediationConfig;
        if (storedConfig != null &&
            !AdUtils.PassesBasicSyncChecks(storedConfig.LastFetchAt, MediationConstants.ADS_CONFIG_FETCH_INTERVAL))
        {
            return;
        }

        MediationConfigDownloader downloader = new MediationConfigDownloader();
        downloader.OnFileDownloaded = OnMediationConfigDownloaded;
        downloader.DownloadMediationConfig();
    }

    /// <summary>Called off the main thread; a failed download keeps the stored config.</summary>
    private static void OnMediationConfigDownloaded(bool success, MediationConfig mediationConfig)
    {
        if (!success)
        {
            return;
        }

        RunOnMainThread(() =>
        {
            Data.MediationConfig = mediationConfig;
            AdUtils.WriteTextToFile(MediationConstants.MEDIATION_HANDLER_DATA_FILE_NAME, Data.ToString());
        });
    }
}
