/*
 * Per-difficulty tuning for rack-based assignment. rackRange spans the rack sizes over which the
 * chance of reusing a rack symbol climbs, and probabilityRange gives the percentages it climbs
 * between. probabilityRange has no JsonProperty, so it serializes under its field name.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

namespace TripleRoyale.GameBoard.IconAssignment.RackBasedAssignment
{
    [Serializable]
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class LevelDifficultyRangeConfig
    {
        [JsonProperty("d")] public DifficultyType difficulty;
        [JsonProperty("r")] public SerializableTuple<int, int> rackRange;
        public SerializableTuple<int, int> probabilityRange;

        public LevelDifficultyRangeConfig(DifficultyType difficulty,
            SerializableTuple<int, int> rackRange, SerializableTuple<int, int> probabilityRange)
        {
            this.difficulty = difficulty;
            this.rackRange = rackRange;
            this.probabilityRange = probabilityRange;
        }
    }
}
