/*
 * Kinds of tile-map action: Add 0, Remove 1, Match 2.
 */
using Newtonsoft.Json;

namespace TripleRoyale.TileMapArea
{
    public enum ActionType
    {
        Add,
        Remove,
        Match,
    }
}
