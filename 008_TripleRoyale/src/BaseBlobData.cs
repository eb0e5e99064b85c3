/*
 * Base for JSON save blobs versioned under "v"; default migration does nothing.
 */
using Newtonsoft.Json;

public  abstract class BaseBlobData
{
    [JsonProperty("v")]
    public int Version { get; set; }

    
    

    public virtual void MigrateBlob(int version, string json)
    {
    }
}
