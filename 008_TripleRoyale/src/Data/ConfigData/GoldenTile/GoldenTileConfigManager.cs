/*
 * Holds golden-tile settings from two sources. The unlock level and event duration come from the
 * "gtr" runtime list, with defaults 6 and 48 hours. Tier definitions and eligible levels come from
 * the "GoldenTilesTierConfig" text file via PSTextConfigProvider. LoadTierConfig must complete
 * before the tier and eligible-level getters return data; until then they log and return null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DataDownloader.ObsaRio;
using UnityEngine;

namespace Data.ConfigData.GoldenTile
{
    public class GoldenTileConfigManager : IDisposable
    {
        private readonly PSTextConfigProvider<string> _textConfigProvider;
        private Dictionary<int, GoldenTileTierConfigData> _allTierData;
        private HashSet<int> _allEligibleLevels;
        private int _goldenTileUnlockLevel;
        private int _goldenTileEventDurationInHours;
        private const string GOLDEN_TILE_RUNTIME = "gtr";
        private const int DEFAULT_UNLOCK_LEVEL = 6;
        private const int DEFAULT_EVENT_DURATON_IN_HRS = 48;
        private const string FILENAME = "GoldenTilesTierConfig";
        private const int LOCAL_VERSION = 0;

        /// <summary>
        /// No initializer and no assignment here, so this holds 0. It is both the client code and
        /// the index read from the version list.
        /// </summary>
        private int CLIENT_TUNING_VERSION;
        private string CONTENT_VERSION = "gcv";

        public GoldenTileConfigManager()
        {
            _goldenTileUnlockLevel = DEFAULT_UNLOCK_LEVEL;
            _goldenTileEventDurationInHours = DEFAULT_EVENT_DURATON_IN_HRS;
            _textConfigProvider = new PSTextConfigProvider<string>($"https://content.example/ps_core_web/zenconnect/GoldenTileConfig/Tuning{GetClientCode()}/staging/v[RuntimeVersion]/", GetRemoteVersion, GetClientCode, OnDataRefresh);
        }

        private void OnDataRefresh(string filename, string data)
        {
        }

        private int GetRemoteVersion(string file)
        {
            string versionRuntimes = RuntimeWrapper.GetRuntimeValue<string>(CONTENT_VERSION, null);
            if (!string.IsNullOrEmpty(versionRuntimes))
            {
                var versionList = PSUtil.ConvertStringToIntList(versionRuntimes, "-");
                // Picks the entry at index CLIENT_TUNING_VERSION from the "-" separated runtime
                // list, falling back to 0. With the field at 0, "4-7" gives 4.
                if (versionList.Count > CLIENT_TUNING_VERSION)
                {
                    return versionList[CLIENT_TUNING_VERSION];
                }
            }

            return 0;
        }

        private int GetClientCode()
        {
            return CLIENT_TUNING_VERSION;
        }

        public async Task LoadTierConfig()
        {
            // Runtimes are applied once now and again on every runtime refresh, then the file is
            // loaded.
            LoadRuntimes();
            RuntimeWrapper.RegisterForRuntimeRefresh(LoadRuntimes);
            await LoadConfig();
        }

        private void LoadRuntimes()
        {
            var runtimeGoldenTileData = RuntimeWrapper.GetRuntimeAsList<int>(GOLDEN_TILE_RUNTIME, "");
            // A runtime list with fewer than two ints is ignored, keeping the previous or default
            // values.
            if (runtimeGoldenTileData == null || runtimeGoldenTileData.Count < 2)
            {
                return;
            }

            // Entry 0 is the unlock level and entry 1 the duration in hours: [10, 24] gives unlock
            // level 10 and 24 hours.
            _goldenTileUnlockLevel = runtimeGoldenTileData[0];
            _goldenTileEventDurationInHours = runtimeGoldenTileData[1];
        }

        private async Task LoadConfig()
        {
            // Always requested at LOCAL_VERSION (0).
            string data = await _textConfigProvider.GetTextConfig(FILENAME, LOCAL_VERSION);
            var allTierConfigData = JsonConvert.DeserializeObject<GoldenTileAllTierConfigData>(data);
            // On a parse failure both collections stay null, so the getters keep reporting "not
            // yet loaded".
            if (allTierConfigData == null)
            {
                Debug.LogError("Json Parse failed for golden tile tier config data");
                return;
            }
            var tierData = allTierConfigData.AllTiersConfigData;
            _allTierData = new Dictionary<int, GoldenTileTierConfigData>();
            foreach (GoldenTileTierConfigData goldenTileTierConfigData in  tierData)
            {
                // Tiers are keyed by their own id; a duplicate id makes Dictionary.Add throw
                // mid-load.
                _allTierData.Add(goldenTileTierConfigData.GoldenTileTierId, goldenTileTierConfigData);
            }

            // Converting to a set removes duplicate level numbers and makes lookups by level fast.
            _allEligibleLevels = new HashSet<int>(allTierConfigData.AllEligibleLevels); 
        }

        public HashSet<int> GetAllEligibleLevels()
        {
            if (_allEligibleLevels == null)
            {
                Debug.LogError("GoldenTileTierConfig is not yet loaded.");
                return null;
            }

            // Returns the stored set itself, so changes made by a caller are seen by every later
            // call.
            return _allEligibleLevels;
        }

        public int GetGoldenTileUnlockLevel()
        {
            return _goldenTileUnlockLevel;
        }

        public int GetGoldenTileEvenDurationInHours()
        {
            return _goldenTileEventDurationInHours;
        }

        public Dictionary<int, GoldenTileTierConfigData> GetAllTierData()
        {
            if (_allTierData == null)
            {
                Debug.LogError("GoldenTileTierConfig is not yet loaded.");
                return null;
            }

            return _allTierData;
        }

        public GoldenTileTierConfigData GetTierDataByTierId(int tierId)
        {
            if (_allTierData == null)
            {
                Debug.LogError("GoldenTileTierConfig is not yet loaded.");
                return null;
            }

            // An unknown tier id is logged and returns null, as does calling before the config is
            // loaded.
            if (!_allTierData.TryGetValue(tierId, out var tierData))
            {
                Debug.LogError($"TierId : {tierId} not present in the config.");
                return null;
            }

            return tierData;
        }

        public void Dispose()
        {
        }
    }
}
