using Newtonsoft.Json;

/// <summary>
/// Per-user values; PriceCeiling defaults to empty rather than null.
/// </summary>
public class IronSourceData
{
    [JsonProperty("userDay")] public int UserDay;
    
    [JsonProperty("priceCeiling")] public string PriceCeiling = "";
}
