/*
 * Where a tile currently sits; None is 0, the default.
 */
using UnityEngine;

namespace TripleRoyale.Tile{
    public enum TileCurrentArea
    {
        None,
        PlayArea,
        TileRack,
    }
}
