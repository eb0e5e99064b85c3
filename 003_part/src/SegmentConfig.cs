/*
 * Holds a build number, an order string and lists of string entries for one client and variant,
 * read from the downloaded mediation JSON; null members are skipped when serialising.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
public class SegmentConfig
{
    [JsonProperty("buildNum")] public int BuildNum;

    [JsonProperty("order")] public string Order = "";

    [JsonProperty("bd")] public List<string> BaseDefaultConfig = new List<string>();

    [JsonProperty("d")] public List<string> DefaultConfig = new List<string>();

    [JsonProperty("ec")] public List<string> ConfigEc = new List<string>();

    [JsonProperty("pc")] public List<string> ConfigPc = new List<string>();
    
    [JsonProperty("pcV2")] public List<string> ConfigPcV2 = new List<string>();
    
    [JsonProperty("pcV2_lat")] public List<string> ConfigPcV2Lat = new List<string>();
    
    /// <summary>
    /// Indexes IronSourceAds by client, then by variant. It returns null when MediationConfig is
    /// missing, and any exception, such as a missing key, is logged and also gives null.
    /// </summary>
    public static SegmentConfig GetIronSourceAdConfig(int client, int variant)
    {
        try
        {
            return MediationHandler.Data.MediationConfig?.MediationConfigResponse.IronSourceAds[client][variant];
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogException(
                new System.Exception("Exception while parsing the downloaded ad json " + e.Message));
        }

        return null;
    }
}
