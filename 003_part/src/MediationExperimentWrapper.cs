/*
 * Keeps the player's experiment assignments in a singleton map from experiment name to Experiment,
 * saved to mediationExperiment.dat and refreshed from a downloaded config. DownloadExperimentJson
 * fetches a MediationExperimentResponse off the main thread, and OnFileDownloaded moves back to
 * the main thread. HandleSyncServerResponse then merges the config's experiment string with the
 * stored choices, keeping, allocating or reallocating variants before saving. GetChosenVariant is
 * the read path; without external setup it reads session-provided data instead. Experiment
 * decodes, serialises and allocates one experiment, and Variant holds one arm's index and
 * probability.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Shape of the downloaded experiment config. e carries the experiment string that
/// HandleSyncServerResponse decodes, and lu is compared with the stored update time.
/// </summary>
[Serializable]
public class MediationExperimentResponse
{
	[JsonProperty("version")] public int version;

	[JsonProperty("lu")] public int lu;
	[JsonProperty("_id")] public string id = "";
	[JsonProperty("p")] public string p = "";
	[JsonProperty("e")] public string e = "";
}

public class MediationExperimentWrapper {
	static MediationExperimentWrapper _instance;

	/// <summary>
	/// Keyed by experiment name. Each value's ExpName matches its key because
	/// HandleSyncServerResponse stores items under expName.
	/// </summary>
	Dictionary<string, Experiment> _experimentsMap = new Dictionary<string, Experiment>();
	/// <summary>
	/// Time of the last successful fetch. Save persists it, Load restores it, and
	/// DownloadExperimentJson checks it before fetching again.
	/// </summary>
	long _lastUpdate = 0;
	/// <summary>
	/// Names appended during a sync whenever a variant is carried over, allocated or reallocated;
	/// nothing here removes entries.
	/// </summary>
	List<string> _expAllocations = new List<string>();
	long _lastUserExperimentsSync = 0;
	// ======================================== Global Mediation Experiment Management ==============================================
	public static MediationExperimentWrapper Instance {
		get { return _instance ?? (_instance = new MediationExperimentWrapper ()); }
	}

	/// <summary>
	/// Turns each Experiment into its ';'-separated Serialise string so the whole map can be
	/// flattened to one string. Deserialise below is the exact inverse.
	/// </summary>
	protected static Dictionary<string, string> Serialise(Dictionary<string, Experiment> experimentsMap)
	{
		Dictionary<string,string> outsideDict = new Dictionary<string, string>();
		foreach (string key in experimentsMap.Keys)
		{
			outsideDict.Add(key, experimentsMap[key].Serialise());
		}

		return outsideDict;
	}

	protected static Dictionary<string, Experiment>         Deserialise(Dictionary<string, string> dict)
	{
		Dictionary<string, Experiment> experimentMap = new Dictionary<string, Experiment>();
		foreach (string key in dict.Keys)
		{
			// Each value must hold the seven ';' fields that Experiment.Serialise writes.
			Experiment val        = Experiment.Deserialise(dict[key]);
			experimentMap.Add(key, val);
		}

		return experimentMap;
	}

	/// <summary>
	/// Returns null both when the name is unknown and when the stored experiment is switched off
	/// for the current platform, so callers cannot tell the two apart.
	/// </summary>
	public virtual Experiment GetExperiment(string expName)
	{
		if (Instance == null)
		{
			return null;
		}

		if (_experimentsMap.ContainsKey(expName))
		{
			Experiment experiment = _experimentsMap[expName];
			if (experiment.CheckAllowed())
			{
				return experiment;
			}
		}

		return null;
	}

	protected void SaveExpAllocationForTracking (string expName) {
		_expAllocations.Add (expName);
	}

	/// <summary>
	/// With external setup off and session ExperimentData present, only that map answers, and a
	/// missing name gives 0 (control). If ExperimentData is null or external setup is on, the
	/// locally stored experiment decides, again giving 0 when it is absent or not allowed.
	/// </summary>
	public int GetChosenVariant(string expName)
	{
		if (!MediationHandler.Instance.UseExternalSetup)
		{
			if (MediationHandler.Instance.AppSessionConfigInstance.ExperimentData is { } experimentDataMAP)
			{
				if (experimentDataMAP.TryGetValue(expName,out int value))
				{
					return value;
				}
				else
				{
					return 0;
				}
			}
		}

		Experiment expItem = GetExperiment(expName);
		if (expItem != null)
		{
			return expItem.GetChosenVariant();
		}

		return 0;
	}

	//Experiment is to be persisted in user's file
	protected static List<Experiment> DecodeUserExperiment(string encodedStr)
	{
		// Input is comma-separated name:version:variant tokens, the format EncodeUserExperiment
		// writes. Empty tokens and tokens with fewer than three parts are dropped, so
		// "btn:2:1,,hud:1:0" yields two experiments.
		List<Experiment> expBuckets = new List<Experiment>();
		if (!string.IsNullOrEmpty(encodedStr))
		{
			string[] tokens = encodedStr.Split(',');
			foreach (string token in tokens)
			{
				if (token == "")
				{
					continue;
				}

				Experiment expItem = Experiment.DecodeFromUser(token);
				if (expItem != null)
				{
					expBuckets.Add(expItem);
				}
			}
		}

		return expBuckets;
	}
	/// <summary>
	/// Builds the comma-joined name:version:variant string. The variant comes from
	/// GetChosenVariant, so a platform-disabled experiment is written as 0. An empty map yields
	/// null, not an empty string.
	/// </summary>
	private static string EncodeUserExperiment(Dictionary<string,Experiment> map)
	{
		string encodedStr = null;
		foreach (KeyValuePair<string, Experiment> item in map)
		{
			Experiment expItem = item.Value;
			string     token = expItem.ExpName + ":" + Convert.ToString(expItem.Version) + ":" + Convert.ToString(expItem.GetChosenVariant());
			if (encodedStr == null)
			{
				encodedStr = token;
			}
			else
			{
				encodedStr = encodedStr + "," + token;
			}
		}

		return encodedStr;
	}

	/// <summary>
	/// Config experiments are separated by ';'. Each token is decoded by
	/// Experiment.DecodeFromConfig and is dropped if it has fewer than six ':' parts.
	/// </summary>
	protected static List<Experiment> DecodeExperimentConfig(string encodedStr)
	{
		List<Experiment> expBuckets = new List<Experiment>();
		if (!string.IsNullOrEmpty(encodedStr))
		{
			string[] tokens = encodedStr.Split(';');
			foreach (string token in tokens)
			{
				if (token == "")
				{
					continue;
				}

				Experiment expItem = Experiment.DecodeFromConfig(token);
				if (expItem != null)
				{
					expBuckets.Add(expItem);
				}
			}
		}

		return expBuckets;
	}

	public void Init()
	{
		if (!MediationHandler.Instance.UseExternalSetup)
		{
			return;
		}

		Load();
	}

	void Save()
	{
		if (!MediationHandler.Instance.UseExternalSetup)
		{
			return;
		}

		JSONObject experimentJson = new JSONObject();
		// The "[:]" and "[*]" delimiters must match those Load passes to
		// ConvertStringToStringDictionary, or the saved map cannot be read back.
		string     convertedStr   = AdUtils.ConvertAnyDictToString(Serialise(_experimentsMap), "[:]", "[*]");
		experimentJson.AddField("arr", convertedStr);
		experimentJson.AddField("lastUpdate", _lastUpdate.ToString());

		AdUtils.WriteTextToFile("mediationExperiment.dat", experimentJson.Print());

		if (AdUtils.IsStagingEnvironment())
		{
			Debug.Log("Mediation: Experiments save: " + experimentJson);
		}
	}
	
	void Load()
	{
		if (!MediationHandler.Instance.UseExternalSetup)
		{
			return;
		}

		// A missing or empty file leaves the in-memory map and _lastUpdate as they were.
		string jsn = AdUtils.LoadTextFromFile("mediationExperiment.dat");
		if (string.IsNullOrEmpty(jsn))
		{
			return;
		}

		JSONObject experimentJson = new JSONObject(jsn);
		string     convertedStr   = experimentJson.GetField("arr").str;
		_experimentsMap = Deserialise(AdUtils.ConvertStringToStringDictionary(convertedStr, "[:]","[*]"));

		long.TryParse(experimentJson.GetField("lastUpdate").str, out _lastUpdate);

		// Frequent logging of experimentsMap creates an unnecessary noise in the staging/QA
		if (AdUtils.IsStagingEnvironment())
		{
			Debug.Log("Mediation: Experiments load: " + _lastUpdate + " " + AdUtils.ConvertAnyDictToString(_experimentsMap,"[:]","[*]"));
		}
	}
	
	// =======================================    Experiment ================

	
	string GetExperimentConfigJsonURL()
	{
		// The path is built from the org key, a fixed prod segment, the game key and the client
		// value from AdUtils.GetClient.
		return string.Format("https://cdn.config-host.example/{0}/configs/{1}/experiments/{2}/{3}/config.json",UserCreation.OrgKey,                   "prod", UserCreation.GameKey, AdUtils.GetClient());
	}
	
	public void DownloadExperimentJson(bool forceSync = false)
	{
		if (!MediationHandler.Instance.UseExternalSetup)
		{
			return;
		}

		if (UserCreation.TrackingId == "")
		{
			return;
		}

		// A fetch runs when AdUtils.PassesBasicSyncChecks accepts _lastUpdate with 900 as the
		// interval, or whenever forceSync is true. AdUnit.IsAdExpired uses the same check for ad
		// expiry.
		if (AdUtils.PassesBasicSyncChecks(_lastUpdate, 900) || forceSync)
		{
			// add the response func parameter calls for the iOS aot types to be able to reach the call
			Newtonsoft.Json.Utilities.AotHelper.EnsureType<MediationExperimentResponse>();
			Newtonsoft.Json.Utilities.AotHelper.EnsureList<string>();
			Newtonsoft.Json.Utilities.AotHelper.EnsureType<int>();
			
			// A faulted task and a null result both report failure with -1. Only a non-null
			// response carries the fetch timestamp forward.
			AdUtils.DownloadJsonTask<MediationExperimentResponse>(GetExperimentConfigJsonURL()).ContinueWith((result) =>
			{
				if (result.IsFaulted)
				{
					OnFileDownloaded(false, null, -1);
				}
				else
				{
					MediationExperimentResponse mediationExperimentResponse = result.Result;
					long                        lastFetchAt                 = AdUtils.GetCurrentTimestamp();

					if (mediationExperimentResponse != null)
					{
						OnFileDownloaded(true, result.Result, lastFetchAt);
					}
					else
					{
						OnFileDownloaded(false, null, -1);
					}
				}
			});
		}
	}
	
	private void OnFileDownloaded(bool success, MediationExperimentResponse mediationExperimentResponse, long lastFetchAt)
	{
		try
		{
			// The continuation may run off the main thread, so the map update is passed to
			// MediationHandler.RunOnMainThread.
			MediationHandler.RunOnMainThread(() =>
			{
				// A failure changes nothing, so _lastUpdate keeps its old value and the next call
				// can try again.
				if (success)
				{
					if (mediationExperimentResponse == null)
					{
						return;
					}

					// The fetch time is recorded even when nothing changes, which holds off the
					// next fetch through the sync check in DownloadExperimentJson.
					_lastUpdate = lastFetchAt;
					if (mediationExperimentResponse.lu != _lastUpdate)
					{
						HandleSyncServerResponse(mediationExperimentResponse.e);
					}
				}
			});
		}
		catch (Exception e)
		{
			Debug.LogException(new Exception("Mediation: Exception in parsing the downloaded runtime data: " + e.Message));
		}
	}
	
	/// <summary>
	/// Merges a downloaded config into _experimentsMap. allocationMap snapshots the current choices
	/// under name_version keys, so an experiment whose name and version are unchanged keeps its
	/// variant. Each config experiment then reuses that choice, keeps a stored negative-version
	/// entry, reallocates from an older version, or is allocated fresh. Stored experiments missing
	/// from the config are removed, and the map is saved.
	/// </summary>
	protected virtual void HandleSyncServerResponse(string experimentString)
	{
		Dictionary<string, int> allocationMap = new Dictionary<string, int>();
		foreach (KeyValuePair<string, Experiment> pair in _experimentsMap)
		{
			Experiment expItem = pair.Value;
			// For example, experiment "btn" at version 3 with variant 2 becomes key "btn_3" with
			// value 2.
			string key = expItem.ExpName + "_" + expItem.Version;
			allocationMap.Add(key, expItem.ChosenVariant);
		}

		bool hasModifiedExp = false;

		List<string> allActiveExpList = new List<string>();

		// decode experimentString & updated experiment excluding in allocation map
		List<Experiment> activeExpList = DecodeExperimentConfig(experimentString);

		for (var i = 0; i < activeExpList.Count; i++)
		{
			Experiment expItem    = activeExpList[i];
			string     expName    = expItem.ExpName;
			int        expVersion = expItem.Version;
			allActiveExpList.Add(expName);

			bool needTracking = false;
			string key = expName + "_" + Convert.ToString(expVersion);
			// Read before this item overwrites the map entry. GetExperiment returns null for a
			// stored item that is not allowed on this platform, which sends the item to fresh
			// allocation.
			Experiment oldExpItem = GetExperiment(expName);
			// Name and version both unchanged: the stored choice is reapplied through
			// AssignVariant, which also logs an assign event.
			if (allocationMap.ContainsKey(key)) // try to get the choice from the map
			{
				expItem.AssignVariant(allocationMap[key]);
			}
			else if (oldExpItem != null && oldExpItem.Version == expVersion)
			{
				expItem.AssignVariant(oldExpItem.GetChosenVariant());
				needTracking = true;
			}
			else if (oldExpItem != null && oldExpItem.Version < 0)
			{
				// A stored experiment with a negative version replaces the config item outright,
				// keeping its own variants, switches and choice.
				expItem = oldExpItem;
			}
			else if (oldExpItem != null && oldExpItem.Version < expVersion) // Reallocation
			{
				// The config version moved up, so the old choice is kept or moved according to how
				// the probabilities changed (see ReallocateVariant).
				expItem.ReallocateVariant(oldExpItem);
				needTracking = true;
			}
			else
			{
				// Reached for new experiments, for stored ones not allowed here, and for stored
				// versions higher than the config's.
				expItem.AllocateVariant();
				needTracking = true;
			}

			if (needTracking)
			{
				SaveExpAllocationForTracking(expName);
			}

			bool modified = true;
			if (_experimentsMap.ContainsKey(expName))
			{
				if (_experimentsMap[expName].Version == expVersion)
				{
					modified = false;
				}
				if (!allocationMap.ContainsKey(key)) // Allocation changes, so resave
				{
					modified = true;
				}
			}

			hasModifiedExp       |= modified;
			// The entry is overwritten with the merged item, which carries the config's
			// probabilities and switches unless the negative-version branch kept the old item.
			_experimentsMap[expName] = expItem;
		}

		// Remove old experiments no longer active
		List<string> activeExpNames = new List<string>();
		// Keys are copied to a list first because removing from a Dictionary while enumerating it
		// throws InvalidOperationException.
		foreach (KeyValuePair<string, Experiment> pair in _experimentsMap)
		{
			activeExpNames.Add(pair.Key);
		}

		foreach (string key in activeExpNames)
		{
			// allActiveExpList holds every name in this config, so any stored experiment absent
			// from it is dropped, including negative-version ones.
			if (!allActiveExpList.Contains(key))
			{
				_experimentsMap.Remove(key);
			}
		}

		// Save runs after every sync, whether or not anything changed.
		Save();
	}
}

/// <summary>
/// One experiment arm. Name is the arm's position in the config list, and Prob is its share, which
/// Experiment.AllocateVariant uses as a cumulative weight.
/// </summary>
public class Variant
{
	public const string DELIMITER_FOR_VARIANTS = "[@]";

	private int   name;
	private float prob;

	public int Name
	{
		get { return name; }
	}

	public  float Prob
	{
		get { return prob; }
	}

	/// <summary>
	/// The stored form is name|prob, so variant 1 with 0.3 becomes "1|0.3".
	/// </summary>
	private string Serialise() {
		StringBuilder sb = new StringBuilder ();
		sb.Append(name.ToString());
		sb.Append("|");
		sb.Append(prob.ToString());
		return sb.ToString ();
	}
	/// <summary>
	/// Needs two '|'-separated parts. A part that fails to parse leaves that field at 0.
	/// </summary>
	private static Variant Deserialise(string data) {
		string[] tokens = data.Split ('|');
		Variant result = new Variant ();
		int.TryParse (tokens [0], out result.name);
		float.TryParse (tokens [1], out result.prob);
		return result;
	}
	public static Variant DecodeFromConfig(int index, string value) {
		Variant result = new Variant ();
		result.name = index;
		// Invariant culture keeps "0.25" readable on devices whose locale uses a comma decimal
		// mark. An unparsable value leaves Prob at 0.
		float.TryParse (value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result.prob);
		return result;
	}

	public static List<string> Serialise(List<Variant> variants) {
		List<string> result = new List<string> ();
		foreach (Variant item in variants) {
			result.Add (item.Serialise ());
		}
		return result;
	}
	public static List<Variant> Deserialise(List<string> variantList) {
		List<Variant> result = new List<Variant> ();
		foreach (string item in variantList) {
			result.Add (Deserialise(item));
		}
		return result;
	}
}

/// <summary>
/// Holds one experiment's config and the player's chosen variant. It implements three ways of
/// setting the choice: random allocation, assignment of a known value, and reallocation after a
/// version change. Each choice is reported to MediationTrack as an experiment event.
/// </summary>
public class Experiment {
    private string expName;
    private int version;
    private int gaDim;
    private int chosenVariant;
    private int iosSwitch;
    private int androidSwitch;
    private List<Variant> variants;

    public Experiment()
    {
        expName = "";
        version = 0;
        // A switch value of 1 lets CheckAllowed pass on that platform, so an undecoded item is
        // allowed everywhere.
        gaDim = -1;
        chosenVariant = 0;
        iosSwitch = 1;
        androidSwitch = 1;

        variants = new List<Variant>();
    }

    // ========================================================
    public string ExpName
    {
        get { return expName; }

        set { expName = value; }
    }

    public int Version
    {
        get { return version; }

        set { version = value; }
    }

    public int GaDim
    {
        get { return gaDim; }

        set { gaDim = value; }
    }

    public int IosSwitch
    {
        get { return iosSwitch; }

        set { iosSwitch = value; }
    }

    public int AndroidSwitch
    {
        get { return androidSwitch; }

        set { androidSwitch = value; }
    }

    public int ChosenVariant
    {
        get { return chosenVariant; }

        set { chosenVariant = value; }
    }

    public List<Variant> Variants
    {
        get { return variants; }
    }

    // ========================================================

    public static Experiment DecodeFromConfig(string expString)
    {
        // The config format is name:version:gaDim:androidSwitch:iosSwitch:[p0,p1,...]. The last
        // part loses its first and last characters, and each comma-separated probability becomes a
        // Variant named by its position. For example, "btn:2:5:1:0:[0.5,0.5]" gives variants 0 and
        // 1 at 0.5 each, and the experiment is switched off on iOS.
        string[] tokens = expString.Split(':');
        if (tokens.Length >= 6)
        {
            Experiment expItem = new Experiment();
            expItem.expName = tokens[0];
            int.TryParse(tokens[1], out expItem.version);
            int.TryParse(tokens[2], out expItem.gaDim);
            int.TryParse(tokens[3], out expItem.androidSwitch);
            int.TryParse(tokens[4], out expItem.iosSwitch);

            string str = tokens[5].Substring(1, tokens[5].Length - 2);
            string[] voffersStrs = str.Split(',');
            for (int voIdx = 0; voIdx < voffersStrs.Length; voIdx++)
            {
                Variant variant = Variant.DecodeFromConfig(voIdx, voffersStrs[voIdx]);
                expItem.variants.Add(variant);
            }

            return expItem;
        }

        return null;
    }

    /// <summary>
    /// Reads name:version:variant. Extra parts are ignored, and fewer than three parts return null.
    /// </summary>
    public static Experiment DecodeFromUser(string expString)
    {
        string[] tokens = expString.Split(':');
        if (tokens.Length >= 3)
        {
            Experiment expItem = new Experiment();
            expItem.expName = tokens[0];
            int.TryParse(tokens[1], out expItem.version);
            int.TryParse(tokens[2], out expItem.chosenVariant);
            return expItem;
        }

        return null;
    }

    /// <summary>
    /// A negative version bypasses both platform switches. Otherwise a switch other than 1 disables
    /// the experiment on its own platform only; in the editor and on other platforms it stays
    /// allowed.
    /// </summary>
    public bool CheckAllowed()
    {
        bool allowed = true;
        if (version < 0)
        {
            return true;
        }

        if (Application.platform == RuntimePlatform.Android && androidSwitch != 1)
        {
            allowed = false;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer && iosSwitch != 1)
        {
            allowed = false;
        }

        return allowed;
    }

    /// <summary>
    /// Returns 0 (control) whenever CheckAllowed fails, so a disabled experiment reads as control
    /// while the stored choice is kept.
    /// </summary>
    public int GetChosenVariant()
    {
        if (!CheckAllowed())
        {
            return 0;
        }

        if (chosenVariant == 0)
        {
            return 0;
        }

        return chosenVariant;
    }

    /// <summary>
    /// Writes seven ';'-separated fields: name, version, variants joined with "[@]", chosen
    /// variant, gaDim, Android switch and iOS switch. Deserialise reads them back in this order.
    /// </summary>
    public string Serialise()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(expName);
        sb.Append(";");
        sb.Append(version);
        sb.Append(";");
        string str = AdUtils.ConvertStringListToString(Variant.Serialise(variants), Variant.DELIMITER_FOR_VARIANTS);
        sb.Append(str);
        sb.Append(";");
        sb.Append(chosenVariant);
        sb.Append(";");
        sb.Append(gaDim);
        sb.Append(";");
        sb.Append(androidSwitch);
        sb.Append(";");
        sb.Append(iosSwitch);
        return sb.ToString();
    }

    public static Experiment Deserialise(string data)
    {
        string[] tokens = data.Split(';');
        Experiment result = new Experiment();
        result.expName = tokens[0];
        int.TryParse(tokens[1], out result.version);
        result.variants = Variant.Deserialise(AdUtils.ConvertStringToStringList(tokens[2], Variant.DELIMITER_FOR_VARIANTS));

        int.TryParse(tokens[3], out result.chosenVariant);
        int.TryParse(tokens[4], out result.gaDim);
        int.TryParse(tokens[5], out result.androidSwitch);
        int.TryParse(tokens[6], out result.iosSwitch);

        return result;
    }

    /// <summary>
    /// Adds each Prob to a running total and picks the first variant whose total exceeds a uniform
    /// random number in [0,1). With probabilities 0.5, 0.3 and 0.2 and a random value of 0.65, the
    /// totals are 0.5 and then 0.8, so variant 1 is chosen. If the probabilities sum below the
    /// random number, control (0) is chosen. A disallowed experiment returns 0 without tracking and
    /// keeps its previous choice.
    /// </summary>
    public virtual int AllocateVariant()
    {
        if (!CheckAllowed())
        {
            return 0;
        }

        float allocatedProb = 0.0f;
        int   i             = 0;
        float randomValue   = (float) AdUtils.RandomObj.NextDouble();

        for (; i < variants.Count; i++)
        {
            allocatedProb += variants[i].Prob;
            if (randomValue < allocatedProb)
            {
                break;
            }
        }

        if (i == variants.Count)
        {
            chosenVariant = 0;
        }
        else
        {
            chosenVariant = variants[i].Name;
        }

        string chosenVariantToken = GetChosenVariantString(chosenVariant);
        Tracking trackingObject = new Tracking()
        {
        	TrackingCategory = "experiment",
        	TrackingEvent = ExpName,
        	TrackingEventDetail1 = Version.ToString() ?? "",
        	TrackingEventDetail2 = chosenVariantToken?? "",
        	TrackingEventDetail3 = "allocate",
        };
        MediationTrack.Instance.TrackCounter(trackingObject);

        return chosenVariant;
    }

    /// <summary>
    /// Sets the choice as given, without checking CheckAllowed or the variant count, and logs an
    /// assign event.
    /// </summary>
    public int AssignVariant(int variant)
    {
        chosenVariant = variant;
        Tracking trackingObject = new Tracking
        {
	        TrackingCategory = "experiment", TrackingEvent = ExpName,
	        TrackingEventDetail1 = Version.ToString() ?? "",
	        TrackingEventDetail2 = GetChosenVariantString(chosenVariant) ?? "",
	        TrackingEventDetail3 = "assign"
        };
        MediationTrack.Instance.TrackCounter(trackingObject);
        return variant;
    }

    /// <summary>
    /// Moves users off their old variant only as much as its share shrank. If the new probability
    /// at the old index is at least the old one, the user stays. Otherwise the user leaves with
    /// chance (old - new) / old and lands on an index whose share grew, weighted by that growth.
    /// With old probabilities 0.5, 0.3, 0.2, new ones 0.5, 0.2, 0.3 and old variant 1, the leave
    /// chance is 0.1 / 0.3 ≈ 0.33, and index 2 is the only one that grew.
    /// </summary>
    public int ReallocateVariant(Experiment oldExperiment)
    {
        Tracking trackingObject;
        // When the experiment is disallowed, the event has no detail 3 and chosenVariant is left
        // as it was.
        if (!CheckAllowed())
        {
            trackingObject = new Tracking()
            {
                TrackingCategory      = "experiment", TrackingEvent = expName, TrackingEventDetail1 = version.ToString() ?? "",
                TrackingEventDetail2 = 0.ToString() ?? ""
            };
            MediationTrack.Instance.TrackCounter(trackingObject);

            return 0;
        }

        // Get old variants and its config probability
        int         oldVariant      = oldExperiment.GetChosenVariant();
        List<Variant> oldVariants     = oldExperiment.Variants;
        float       oldVariantProb  = oldVariants.Count > oldVariant ? oldVariants[oldVariant].Prob : 0.0f;
        float       curVariantProb  = variants.Count > oldVariant ? variants[oldVariant].Prob : 0.0f;

        if (curVariantProb >= oldVariantProb)
        {
            chosenVariant = oldVariant;
        }
        else
        {
            float randomValue = (float) AdUtils.RandomObj.NextDouble();
            float prob        = (oldVariantProb - curVariantProb) / oldVariantProb;
            if (randomValue < prob)
            {
                // The reallocation part is in the excess criteria being accumulated and assigned to
                // other variants present in the newConfiguration.

                float reallocRandom = (float) AdUtils.RandomObj.NextDouble();

                // This is the variant size as in what is found in
                // C1 - 30, C2 - 20 Control - 50 (50 + 50 + 30 = 130 ; variant count could be 3 with the last value being ignored )
                int lastCounter = variants.Count > oldVariants.Count ? variants.Count : oldVariants.Count;

                float                                total      = 0.0f;
                List<Dictionary<string, float>> excessList = new List<Dictionary<string, float>>();
                for (int i = 0; i < lastCounter; i++)
                {
                    float excOldProb = 0.0f;
                    float excNewProb = 0.0f;
                    if (oldVariants.Count > i)
                    {
                        excOldProb = oldVariants[i].Prob;
                    }

                    if (variants.Count > i)
                    {
                        excNewProb = variants[i].Prob;
                    }

                    // Only indexes whose probability grew are candidates. Each is stored with its
                    // index under v and its growth under d.
                    float excess = excNewProb - excOldProb;
                    if (excess > 0)
                    {
                        total += excess;

                        Dictionary<string, float> excessItem = new Dictionary<string, float>();
                        excessItem.Add("v", (float) i);
                        excessItem.Add("d", excess);
                        excessList.Add(excessItem);
                    }
                }

                float allocatedVal = 0;
                bool  allocated    = false;
                for (int j = 0; j < excessList.Count; j++)
                {
                    Dictionary<string, float> excessItem = excessList[j];
                    // Dividing by total makes the candidates' weights sum to 1, so reallocRandom
                    // picks among them in proportion to their growth.
                    float                     excess     = excessItem["d"] / total;
                    allocatedVal += excess;
                    if (allocatedVal >= reallocRandom)
                    {
                        chosenVariant = (int) excessItem["v"];
                        allocated     = true;
                        break;
                    }
                }

                // Covers the case where rounding leaves the running sum just below reallocRandom:
                // the last candidate is taken, or control if no index grew.
                if (!allocated)
                {
                    if (excessList.Count == 0)
                    {
                        chosenVariant = 0;
                    }
                    else
                    {
                        chosenVariant = (int) excessList[excessList.Count - 1]["v"];
                    }
                }
            }
            else
            {
                chosenVariant = oldVariant;
            }
        }

        trackingObject = new Tracking()
        {
            TrackingCategory    = "experiment",
            TrackingEvent       = expName,
            TrackingEventDetail1 = version.ToString() ?? "",
            TrackingEventDetail2 = GetChosenVariantString(chosenVariant),
            TrackingEventDetail3 = "allocate"
        };
        MediationTrack.Instance.TrackCounter(trackingObject);
        return chosenVariant;
    }

    /// <summary>
    /// Tracking label for a variant number: 0 is control, 1 to 9 become var1 to var9, and anything
    /// else is default.
    /// </summary>
    public string GetChosenVariantString(int variant)
    {
        string chosenVariantToken = "control";
        switch (variant)
        {
            case 0:
                chosenVariantToken = "control";
                break;
            case 1:
                chosenVariantToken = "var1";
                break;
            case 2:
                chosenVariantToken = "var2";
                break;
            case 3:
                chosenVariantToken = "var3";
                break;
            case 4:
                chosenVariantToken = "var4";
                break;
            case 5:
                chosenVariantToken = "var5";
                break;
            case 6:
                chosenVariantToken = "var6";
                break;
            case 7:
                chosenVariantToken = "var7";
                break;
            case 8:
                chosenVariantToken = "var8";
                break;
            case 9:
                chosenVariantToken = "var9";
                break;
            default:
                chosenVariantToken = "default";
                break;
        }

        return chosenVariantToken;
    }
}
