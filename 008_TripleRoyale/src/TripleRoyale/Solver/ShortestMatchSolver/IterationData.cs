using System.Collections.Generic;
using Newtonsoft.Json;

namespace TripleRoyale.Solver.ShortestMatchSolver
{
    /// <summary>
    /// Per-iteration snapshot of solver state, serialized with Newtonsoft.Json under the
    /// JsonProperty names rather than the field names, so renaming a field keeps the JSON stable
    /// but changing a JsonProperty string breaks readers of earlier output.
    /// </summary>
    public class IterationData
    {
        /// <summary>
        /// Iteration data at Iteration idx
        /// In case it ShortestMatchSolver, it should always be unique 
        /// through the game, as there won't be any back tracking,
        /// Unlike ExactPath Solver
        /// </summary>
        [JsonProperty("iterationNum")]
        public int iterationNum;
        
        /// <summary>
        /// Cumulative tile cleared
        /// </summary>
        [JsonProperty("numOfTilesCleared")]
        public int numberOfTilesCleared;
        
        /// <summary>
        /// Accumulated number of matches found during this iteration
        /// </summary>
        [JsonProperty("numberOfMatchesFound")]
        public int numberOfMatches;

        /// <summary>
        /// Number of matches at this iteration
        /// </summary>
        [JsonProperty("playableTilesMatches")] 
        public SortedDictionary<int, int> playableTilesMatches;

        /// <summary>
        /// Total playable tiles at the start of this iteration
        /// </summary>
        [JsonProperty("totalPlayableTiles")]
        public int totalPlayableTiles;

        /// <summary>
        /// Total number of unique tile symbols remaining in the board at the start this iteration 
        /// </summary>
        [JsonProperty("numberOfUniqueTileSymbols")] 
        public int numberOfUniqueTileSymbols;

        /// <summary>
        /// Number of random pops of a tile from the puzzle data to resolve a deadlock
        /// </summary>
        [JsonProperty("numOfRandomMoves")]
        public int numberOfRandomMoves;

        /// <summary>
        /// Mapping from tile symbol id to number of such tiles in rack at this iteration 
        /// </summary>
        [JsonProperty("tileRackData")]
        public SortedDictionary<int,int> tileRackData;
        
        /// <summary>
        /// Both dictionaries are created here so callers can add entries without a null check;
        /// SortedDictionary keeps keys in ascending order, so serialized output has a stable key
        /// order.
        /// </summary>
        public IterationData()
        {
            // Deserialization can still replace these with null if the JSON holds an explicit null
            // for the key.
            tileRackData = new SortedDictionary<int, int>();
            playableTilesMatches = new SortedDictionary<int, int>();
        }
    }
}
