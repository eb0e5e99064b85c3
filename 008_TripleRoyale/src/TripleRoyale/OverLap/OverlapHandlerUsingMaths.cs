/*
 * Decides tile overlap for the level generator. Each tile is turned into a square built from the
 * fixed 0.66f value, the tile's x and y, and 0f, and SquareUtils decides whether two squares
 * overlap. FindAllSubNodes uses that test to collect the overlapping tiles that have a greater z
 * than a given tile.
 */
using System.Collections.Generic;
using TripleRoyale.LevelGenerator;
using Utils.Geometry;

namespace TripleRoyale.OverLap
{
    public class OverlapHandlerUsingMaths : IOverLapHandler
    {
        private SquareUtils _squareUtils;

        public OverlapHandlerUsingMaths()
        {
            _squareUtils = new SquareUtils();
        }

        public bool CheckIfTwoTilesOverlap(GeneratorTile tile1, GeneratorTile tile2)
        {
            var square1 = GetSquareFromTile(tile1);
            var square2 = GetSquareFromTile(tile2);
            return _squareUtils.CheckSquareOverlap(square1, square2);
        }

        private Square GetSquareFromTile(GeneratorTile tile1)
        {
            return new Square(0.66f, tile1.Pos.x, tile1.Pos.y, 0f);
        }

        public List<GeneratorTile> FindAllSubNodes(GeneratorTile tile, List<GeneratorTile> tiles)
        {
            var subNodeList = new List<GeneratorTile>();
            foreach (var generatorTile in tiles)
            {
                // Only a strictly greater z counts, and z plays no part in the overlap test, so
                // tiles with the same z, including the tile itself, are never returned.
                if (generatorTile.Pos.z > tile.Pos.z && CheckIfTwoTilesOverlap(generatorTile, tile))
                {
                    subNodeList.Add(generatorTile);
                }
            }

            return subNodeList;
        }

        public void Dispose()
        {
        }
    }
}
