/*
 * Carries symbol-mode settings out of SymbolModeManager. TileIconCounts holds tiles per type (sets
 * times three), and both collections start empty.
 */
using System.Collections.Generic;

namespace TripleRoyale.LevelEditor.SymbolMode
{
    public class SymbolModeOutput
    {
        public int SameSymbolAffinity;
        public int WindowSize;
        public Dictionary<Tile.Tiletype, int> TileIconCounts;
        public List<int> Seeds;

        public SymbolModeOutput()
        {
            TileIconCounts = new Dictionary<Tile.Tiletype, int>();
            Seeds = new List<int>();
        }
    }
}
