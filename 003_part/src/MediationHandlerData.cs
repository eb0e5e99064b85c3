/*
 * Holds the deserialised mediation configuration and reads or writes it as JSON through
 * Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class MediationHandlerData
{
    public MediationConfig MediationConfig;

    public static void LoadFromString(ref MediationHandlerData mediationHandlerData, string data)
    {
        try
        {
            Newtonsoft.Json.Utilities.AotHelper.EnsureType<MediationConfigResponse>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureList<List<SegmentConfig>>();
            Newtonsoft.Json.Utilities.AotHelper.EnsureDictionary<string, string>();
            // The caller's reference changes only if deserialisation succeeds. On an exception the
            // stack trace is logged and the old object is kept.
            mediationHandlerData = JsonConvert.DeserializeObject<MediationHandlerData>(data);
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("// mediation data is faulty for some reason: " + e.StackTrace));
        }
    }
    
    public override string ToString()
    {
        // Serialises the whole object, including MediationConfig, to a JSON string.
        return JsonConvert.SerializeObject(this);
    }
}
