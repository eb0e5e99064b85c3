/*
 * Root JSON shape of the golden-tile config: all tier entries under "gtatc" and the eligible level
 * numbers under "gtl".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data.ConfigData.GoldenTile
{
    public class GoldenTileAllTierConfigData
    {
        [JsonProperty("gtatc")]
        public List<GoldenTileTierConfigData> AllTiersConfigData;

        [JsonProperty("gtl")]
        public List<int> AllEligibleLevels;

        /// <summary>
        /// Both lists start empty so missing keys parse as empty lists. Json.NET can use this
        /// private constructor.
        /// </summary>
        private GoldenTileAllTierConfigData()
        {
            AllTiersConfigData = new List<GoldenTileTierConfigData>();
            AllEligibleLevels = new List<int>();
        }
    }
}
