/*
 * Describes a level layout: tile layers, icon counts per tile type, tuning values, candidate seeds
 * and the tile population order. The population order defaults to BottomUp.
 */
using System.Collections.Generic;
using common_infra.Unity.lib;
using Data.ConfigData.BaseClasses;
using Newtonsoft.Json;

namespace Data.ConfigData.UtilityClasses
{
    public class NewLevelConfigData
    {
        [JsonProperty("tcd")]
        public List<LayerData> LayerData;

        [JsonProperty("tic")]
        public Dictionary<NewTileType, int> TileIconCounts;

        [JsonProperty("ssa")]
        public int SameSymbolAffinity;
        
        [JsonProperty("mw")]
        public int MaxWindow;

        [JsonProperty("seeds")]
        public List<int> Seeds;
        
        [JsonProperty("tpl")]
        public TilePopulationLogic PopulationLogic;

        public int GetSeedForLevel()
        {
            // An empty seed list gives seed 0. A null list, which occurs when the JSON lacks
            // "seeds", throws here.
            if (Seeds.Count <= 0)
            {
                return 0;
            }

            var random = new PSRandom();
            // Picks a fresh random seed on every call, so repeated calls for one level can return
            // different seeds.
            return Seeds[random.GetNextInt(0, Seeds.Count)];
        }

        public NewLevelConfigData()
        {
            PopulationLogic = TilePopulationLogic.BottomUp;
        }
    }
}
