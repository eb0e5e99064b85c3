/*
 * Keeps the runtime key/value settings used by mediation and persists the full downloaded
 * MediationRuntime in "mediationRuntime.dat". Init loads the saved object and rebuilds the static
 * lookup. DownloadRuntimeJson fetches a fresh response off the main thread, at most once per sync
 * window unless forced. OnFileDownloaded then applies it on the main thread, but only when its lu
 * differs from the stored one. PopulateRuntimeJson turns the "r" string into the static
 * runtimeMediationJson that GetRuntimeString reads. Without the external setup, every method
 * except GetRuntimeString returns at once.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using UnityEngine;

/* We need to use this wrapper class as we don't want to re-write the ad provider's class instances to json, but rather write the complete json content */
public class MediationRuntimeWrapper
{
    /// <summary>
    /// Null until Load runs, so Init must be called before DownloadRuntimeJson, which reads its
    /// LastFetchAt.
    /// </summary>
    private MediationRuntime mediationRuntime;

    private static MediationRuntimeWrapper instance;
    public static MediationRuntimeWrapper Instance
    {
        get
        {
            return instance ?? (instance = new MediationRuntimeWrapper());
        }
    }

    public void Init()
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        Load();
    }

    // SECTION SAVING AND LOADING

    private void Save()
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        string saveString = JsonConvert.SerializeObject(mediationRuntime);
        AdUtils.WriteTextToFile("mediationRuntime.dat", saveString);
    }

    private void Load()
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        string saveString = AdUtils.LoadTextFromFile("mediationRuntime.dat");

        // A missing or empty save gives an empty MediationRuntime with a null response, so the
        // first successful download is always applied and runtimeMediationJson stays empty until
        // then.
        if (string.IsNullOrEmpty(saveString))
        {
            // set the persistent disk object
            mediationRuntime = new MediationRuntime();
            return;
        }
        mediationRuntime = JsonConvert.DeserializeObject<MediationRuntime>(saveString);
        // Rebuilds the lookup from the saved response so runtime values are available before any
        // download completes.
        PopulateRuntimeJson(mediationRuntime);
        
        if (AdUtils.IsStagingEnvironment())
        {
            Debug.Log("Mediation: Runtimes load: " + JsonConvert.SerializeObject(mediationRuntime));
        }
    }

    /** Runtime config json sample
     {"lu":1,"r":"adjust_froas,1;ads_splash_wait_time,3000;ads_delay_show_interstitial,0;ads_returned_watch,1;ads_allow_appopen_impression,1;"}
     **/
    
    private const string Base = "https://cdn.config-host.example/{0}/configs/{1}/runtimes/{2}/{3}/current/config.json";
    
    private string GetRuntimeConfigJsonURL()
    {
        // Fills the template's four slots with the org key, a fixed "prod" environment, the game
        // key and the client from AdUtils.GetClient.
        string customiseString = string.Format(Base, UserCreation.OrgKey, "prod", UserCreation.GameKey, AdUtils.GetClient());
        return customiseString;
    }

    /* runtimeConfig Json download related callbacks */
    /**
     * Download mediation runtime data, called from MediationSetup at app launch from external environment
     */
    public void DownloadRuntimeJson(bool forceSync = false)
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            return;
        }
        
        // lock the sync for 5 minutes unless a sync is forced
        if (AdUtils.PassesBasicSyncChecks(mediationRuntime.LastFetchAt, 300L) || forceSync)
        {
            #region AOT
            AotHelper.EnsureType<MediationRuntimeResponse>();
            AotHelper.EnsureList<string>();
            AotHelper.EnsureType<int>();

            #endregion

            AdUtils.DownloadJsonTask<MediationRuntimeResponse>(GetRuntimeConfigJsonURL()).
            ContinueWith(result =>
            {
                if (!result.IsFaulted)
                {
                    MediationRuntime runtimeObj = new MediationRuntime
                    {
                        MediationRuntimeResponse = result.Result,
                        LastFetchAt = AdUtils.GetCurrentTimestamp()
                    };

                    if (runtimeObj.MediationRuntimeResponse != null)
                    {
                        // already in another thread, OnFileDownloaded moves the work to the main thread
                        OnFileDownloaded(true, runtimeObj);
                    }
                    else
                    {
                        OnFileDownloaded(false, null);
                    }
                }
                else
                {
                    OnFileDownloaded(false, null);
                }
            });
        }
    }

    private void OnFileDownloaded(bool success, MediationRuntime runtimeObj)
    {
        try
        {
            MediationHandler.RunOnMainThread(() =>
            {
                if (success)
                {
                    int newRuLu = runtimeObj.MediationRuntimeResponse.lu;
                    // lu serves as the version of the runtime set: an unchanged lu skips both
                    // PopulateRuntimeJson and Save, so mediationRuntime, including its
                    // LastFetchAt, keeps the older values.
                    if (mediationRuntime.MediationRuntimeResponse == null || mediationRuntime.MediationRuntimeResponse.lu != newRuLu)
                    {
                        PopulateRuntimeJson(runtimeObj);
                        Save();
                    }
                }
            });
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Mediation: Exception in parsing the downloaded runtime data: " + e.Message));
        }
    }

    private void PopulateRuntimeJson(MediationRuntime runtimeObj)
    {
        mediationRuntime = runtimeObj;
        // Splits on ';' and drops empty pieces, then splits each piece on ',' into key and value;
        // the sample above gives, e.g., key "ads_splash_wait_time" with string value "3000".
        string[] fields = runtimeObj.MediationRuntimeResponse.r.Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries);
        // A fresh object replaces the old lookup, so keys absent from the new string disappear
        // rather than keeping earlier values.
        runtimeMediationJson = new JSONObject();
        for (int i = 0; i < fields.Length; i++)
        {
            if (!string.IsNullOrEmpty(fields[i]))
            {
                string[] kv = fields[i].Split(new[] {","}, StringSplitOptions.None);
                runtimeMediationJson.SetField(kv[0], kv[1]);
            }
        }
    }

    public static string GetRuntimeString(string key)
    {
        if (!MediationHandler.Instance.UseExternalSetup)
        {
            // When the app session has RuntimeData, a missing key returns empty instead of falling
            // back to the downloaded values; only a null RuntimeData falls through to
            // runtimeMediationJson.
            if (MediationHandler.Instance.AppSessionConfigInstance.RuntimeData != null)
            {
                if (MediationHandler.Instance.AppSessionConfigInstance.RuntimeData.TryGetValue(key, out string val))
                {
                    return val;
                }
                return string.Empty;
            }
        }

        if (runtimeMediationJson.HasField(key))
        {
            return runtimeMediationJson.GetField(key).str;
        }

        return string.Empty;
    }
    
    /// <summary>
    /// Static so GetRuntimeString can read it without the instance; it starts empty, so lookups
    /// return empty until PopulateRuntimeJson has run.
    /// </summary>
    private static JSONObject runtimeMediationJson = new JSONObject();
}
