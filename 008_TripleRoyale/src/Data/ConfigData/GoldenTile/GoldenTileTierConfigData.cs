/*
 * One golden-tile tier: its id, its target value, and the rewards given for it.
 */
using System.Collections.Generic;
using TripleRoyale.Reward;
using Newtonsoft.Json;

namespace Data.ConfigData.GoldenTile
{
    public class GoldenTileTierConfigData
    {
        [JsonProperty("gtti")]
        public int GoldenTileTierId;
        [JsonProperty("gttt")]
        public int GoldenTileTierTarget;
        [JsonProperty("gttr")]
        public List<GameReward> GoldenTileTierRewards;

        /// <summary>
        /// Rewards start as an empty list so a tier without "gttr" has no rewards instead of null;
        /// Json.NET can call this private constructor.
        /// </summary>
        private GoldenTileTierConfigData()
        {
            GoldenTileTierRewards = new List<GameReward>();
        }
    }
}
