using System;
using System.Collections.Generic;

namespace TripleRoyale.OptimalMoveFinder
{
    using Tile = TripleRoyale.Tile.Tile;

    /// <summary>
    /// Finds good moves on the current board for hints and tutorials. Bound as a singleton by
    /// GameplayScreen for one level; Initialise must run before the getters.
    /// </summary>
    public interface IOptimalMoveFinder : IDisposable
    {
        void Initialise();

        /// <summary>
        /// The single tile the player should tap next, or null when there is none.
        /// </summary>
        Tile GetNextTileToMove();

        /// <summary>
        /// The tiles that together make the best next match.
        /// </summary>
        List<Tile> GetBestMatchTileSet();
    }
}
