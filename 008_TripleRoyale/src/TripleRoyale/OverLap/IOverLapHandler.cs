/*
 * Contract for tile overlap: a test of two generator tiles for overlap and a search of a tile list
 * for one tile's sub-nodes; implementations must be disposable.
 */
using System;
using System.Collections.Generic;
using TripleRoyale.LevelGenerator;

namespace TripleRoyale.OverLap
{
    public interface IOverLapHandler : IDisposable
    {
        bool CheckIfTwoTilesOverlap(GeneratorTile tile1, GeneratorTile tile2);
        List<GeneratorTile> FindAllSubNodes(GeneratorTile tile, List<GeneratorTile> tiles);
    }
}
