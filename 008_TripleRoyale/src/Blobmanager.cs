/*
 * Keeps one typed save blob and the JSON string the caller last reported as synced, and turns the
 * live blob into either full JSON or a JSON diff patch against that synced copy. A full save is
 * needed while nothing has been synced or the synced copy's "v" field differs from the blob's
 * Version. RestoreBlob populates the existing blob in place when versions match and otherwise
 * passes the raw JSON to the blob's MigrateBlob.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq; 
using JsonDiffPatchDotNet;

public class BlobManager<T> : IBlobManager where T : BaseBlobData, new() 
{
    public T Blob { get { return _blob; } }

    
    private string _blobType;
    private T _blob;
    private string _lastSyncedBlob;
    private long _lastUpdate;
    

    public BlobManager(string blobType)
    {
        _blob = new T();
        _blobType = blobType;
        _lastSyncedBlob = null; 
        _lastUpdate = 0;        
    }

    public string GetBlobId()
    {
        return _blobType;
    }


    public string GetFullData()
    {
        return JsonConvert.SerializeObject(_blob);
    } 

    public string GetDiffData()
    {
        var jdp = new JsonDiffPatch();
        // Needs a baseline from UpdateLastSyncedBlob; IsFullSaveRequired returns true while none
        // exists.
        JToken left = JToken.Parse(_lastSyncedBlob);
        JToken right = JToken.Parse(GetFullData());
        JToken patch = jdp.Diff(left, right);

        if (patch != null)
            return patch.ToString(Formatting.None, Array.Empty<JsonConverter>());

        // An empty string means the live blob serializes identically to the synced baseline.
        return "";
    }

    public bool IsFullSaveRequired()
    {
        if (_lastSyncedBlob == null) 
            return true;

        if (ExtractBlobVersion(_lastSyncedBlob) != _blob.Version)
            return true;

        return false;
    }

    public string LastSyncedBlob()
    {
        return _lastSyncedBlob;
    }

    public void UpdateLastSyncedBlob(string json)
    {
        _lastSyncedBlob = json;
    }

    public long GetLastUpdateTimestamp()
    {
        return _lastUpdate;
    }

    public void SetLastUpdateTimestamp(long timestamp)
    {
        _lastUpdate = timestamp;
    }

    public void RestoreBlob(string json)
    {
        int jsonVersion = ExtractBlobVersion(json);
        
        if (jsonVersion == _blob.Version)
        {
            JsonConvert.PopulateObject(json, _blob); 
        }
        else
        {
            // With the base MigrateBlob the blob keeps its current values and the JSON is ignored.
            _blob.MigrateBlob(jsonVersion, json);
        }
    }
    public int ExtractBlobVersion(string json)
    {
        Dictionary<string, object> parsed = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        if (parsed != null && parsed.ContainsKey("v"))
        {
            int version;
            if (int.TryParse(parsed["v"].ToString(), out version))
            {
                return version;
            }
        }

        UnityEngine.Debug.LogError("ERROR!! Could not extract Blob version!");

        // Falling back to the live Version makes RestoreBlob populate as if versions matched, and
        // IsFullSaveRequired sees no mismatch.
        return _blob.Version;
    }
}
