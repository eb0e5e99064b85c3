/*
 * Newtonsoft.Json shapes for solver results, nested as level, then seed, then iteration data, with
 * JSON keys given by the JsonProperty attributes. In the two classes marked with JsonObject, null
 * members are left out when serialized.
 */
using System.Collections.Generic;
using Data.ConfigData.BaseClasses;
using Newtonsoft.Json;

namespace TripleRoyale.Solver.ShortestMatchSolver
{
    //[Data Should map with JSON
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class ShortestMatchSolverData
    {
        /// <summary>
        /// The list is written under the key "levelNum", the same key each LevelData uses for its
        /// own level number.
        /// </summary>
        [JsonProperty("levelNum")]
        public List<LevelData> LevelDatas;
        
        public ShortestMatchSolverData()
        {
            LevelDatas = new List<LevelData>();
        }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class LevelData
    {
        [JsonProperty("levelNum")]
        public int levelNum;
        
        [JsonProperty("numOfTiles")]
        public int numberOfTiles;
        
        [JsonProperty("populationLogic")]
        public TilePopulationLogic algoUsed;
        
        /// <summary>
        /// Created empty in the constructor, so a level with no seeds serializes as an empty list.
        /// </summary>
        [JsonProperty("seedData")]
        public List<SeedData> SeedData;

        public LevelData()
        {
            SeedData = new List<SeedData>();
        }
    }
    
    public class SeedData
    {
        [JsonProperty("assumedDiff")]
        public int assumedDifficulty;
        
        [JsonProperty("diffIter")]
        public int diffIter;
        
        [JsonProperty("seedNum")]
        public int seedNum;
        
        [JsonProperty("solves")]
        public int solvedIterations;
        
        [JsonProperty("totalIteration")]
        public int totalIterations;
        
        [JsonProperty("topLayerMatches")]
        public int topLayerMatches;
        
        [JsonProperty("iterationData")]
        public List<IterationData> iterationData;

        public SeedData()
        {
            iterationData = new List<IterationData>();
            // -1 sets this apart from a real count of 0 when no value was ever assigned.
            topLayerMatches = -1;
        }
    }
}
