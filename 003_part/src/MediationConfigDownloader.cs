/*
 * Fetches the per-game ad mediation config JSON and hands it to subscribers with a fetch timestamp
 * attached. GetAdConfigJsonURL builds the address in one of two ways. Without the external setup
 * it uses the app session config's environment and game key. With the external setup it uses
 * UserCreation's org and game keys and a fixed "prod" environment. DownloadMediationConfig starts
 * the async download and reports through OnFileDownloaded. It passes true with a MediationConfig
 * only when the task did not fault and the parsed response is non-null, and false with null
 * otherwise.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;

public class MediationConfig
{
    [JsonProperty("lastFetchAt")] public long LastFetchAt;

    [JsonProperty("mcr")] public MediationConfigResponse MediationConfigResponse;
}

[Serializable]
public class MediationConfigResponse
{
    [JsonProperty("ironSourceAds")] public List<List<SegmentConfig>> IronSourceAds = new List<List<SegmentConfig>>();
}

public class MediationConfigDownloader
{
    public Action<bool, MediationConfig> OnFileDownloaded;

    private static string GetAdConfigJsonURL()
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            string gameKey = MediationHandler.Instance.AppSessionConfigInstance.GameKey;
            string fileEnv = MediationHandler.Instance.AppSessionConfigInstance.Env;
            string adsConfigUrl = $"https://web.ads-host.example/misc_web_server/configs/{fileEnv}/admon/{gameKey}/config.json";
            return adsConfigUrl;
        }
        else
        {
            string orgKey = UserCreation.OrgKey;
            string fileEnv = "prod";
            string adsConfigUrl = $"https://cdn.config-host.example/{orgKey}/configs/{fileEnv}/admon/{UserCreation.GameKey}/config.json";
            return adsConfigUrl;
        }
    }

    // downloads new json file if available
    public void DownloadMediationConfig()
    {
        #region AOT

        // Registers these generic types with Newtonsoft's AOT helper so ahead-of-time compiled
        // builds keep the constructors the deserializer needs for MediationConfigResponse's nested
        // lists.
        AotHelper.EnsureType<MediationConfigResponse>();
        AotHelper.EnsureList<List<SegmentConfig>>();
        AotHelper.EnsureType<SegmentConfig>();
        #endregion
        
        AdUtils.DownloadJsonTask<MediationConfigResponse>(GetAdConfigJsonURL()).
            ContinueWith(result =>
            {
                if (!result.IsFaulted)
                {
                    MediationConfig config = new MediationConfig()
                    {
                        MediationConfigResponse = result.Result,
                        LastFetchAt = AdUtils.GetCurrentTimestamp()
                    };
                    
                    if (config.MediationConfigResponse != null)
                    {
                        OnFileDownloaded?.Invoke(true, config);
                    }
                    else
                    {
                        OnFileDownloaded?.Invoke(false, null);
                    }
                }
                else
                {
                    OnFileDownloaded?.Invoke(false, null);
                }
            });
    }
}
