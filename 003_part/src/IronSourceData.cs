using Newtonsoft.Json;

/// <summary>
/// Per-user values; PriceCeiling defaults to empty rather than null.
/// </summary>
public class IronSourceData
{
    [JsonProperty("userDay")] public int UserDay;
    
    [JsonProperty("priceCeiling")] public string PriceCeiling = "";

    /// <summary>
    /// Client numbers as AdUtils.GetClient returns them. DTI is taken to be the iOS client, whose
    /// limit-ad-tracking users get the separate "lat" price ceilings.
    /// </summary>
    public enum Client
    {
        DTI = MediationConstants.CLIENT_IOS
    }
}
