#if UNITY_PURCHASING
using Assets.Scripts.V3._0;
#endif

using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class MediationSessionConfig
{
	public string UserId;
	public string Country;
	public long UserInstallTimestamp;
	public bool ConsentGranted;
	public bool LimitAdTrackingOn;
	public AppSessionConfig AppSessionConfig;
}

public class AppSessionConfig
{
	public string GameKey = "";
	public string Env;
	public Dictionary<string, string> RuntimeData;
	public Dictionary<string, int> ExperimentData;
}
