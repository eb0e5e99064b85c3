/*
 * Data shapes for runtime mediation config: a downloaded MediationRuntimeResponse plus the local
 * time it was fetched.
 */
using System;
using Newtonsoft.Json;
using UnityEngine.Networking;

public class MediationRuntime
{
	[JsonProperty("lastFetchAt")] public long LastFetchAt;
	[JsonProperty("mrr")] public MediationRuntimeResponse MediationRuntimeResponse;
}

[Serializable]
public class MediationRuntimeResponse
{
	[JsonProperty("version")] public int version = 0;
	[JsonProperty("_id")] public string id = "";
	/// <summary>
	/// client starts at -1 until a response sets it.
	/// </summary>
	[JsonProperty("cli")] public int client = -1;
	[JsonProperty("r")] public string r = "";
	[JsonProperty("lu")] public int lu = 0;
}
