/*
 * Holds a tile together with its x, y and z grid indices, set once through the constructor.
 */
using UnityEngine;
using TripleRoyale.Tile;

namespace TripleRoyale.GameBoard
{
    public class TileInfo
    {

        public int xIndex;
        public int yIndex;
        public int zIndex;
        public Tile.Tile tile;

        public TileInfo(int _xIndex, int _yIndex, int _zIndex, Tile.Tile _tile)
        {
            xIndex = _xIndex;
            yIndex = _yIndex;
            zIndex = _zIndex;
            tile = _tile;
        }
    }
}
