using System.Collections.Generic;
using TripleRoyale.Tile;
using static TripleRoyale.Tile.TileUtility;

namespace TripleRoyale.GameBoard.IconAssignment
{
    /// <summary>
    /// Base interface for providing assignment logic for tiles.
    /// </summary>
    public interface ITileAssignmentLogic
    {
        /// <summary>
        /// Assigns tile icons to tiles based on the base logic provided.
        /// </summary>
        /// <param name="tileGraph">Tile graph.</param>
        /// <param name="tilesDictionary">Particular tile element dictionary.</param>
        /// <param name="tileRack">Tile rack component.</param>
        /// <param name="solutionQueue">Solution queue of tiles.</param>
        /// <param name="tileAssignmentParamsArray">Tile assignment parameters such as count and affinity.</param>
        /// <param name="matchPlusPlusLogic">Apply match plus plus logic. Same asynmmetric icons together or not.</param>
        void AssignTileIcons(TileGraph tileGraph, IReadOnlyDictionary<int,TileModel> tilesDictionary, IReadOnlyCollection<TileModel> tileRack, Queue<Tiletype> solutionQueue, TileAssignmentParams[] tileAssignmentParamsArray, bool matchPlusPlusLogic);
        
        /// <summary>
        /// Gives next tile element id based on the type of tile and the logic provided.
        /// </summary>
        /// <param name="tileGraph">Tile graph.</param>
        /// <param name="tilesDictionary">Particular tile element dictionary.</param>
        /// <param name="chosenTileType">Tile type that needs to be chose as Tile Icon.</param>
        /// <param name="sameSymbolAffinity">Same tiles together or not.</param>
        /// <returns>The tile identifier for chosen symbol.</returns>
        int GetTileIdForChosenSymbol(TileGraph tileGraph, IReadOnlyDictionary<int,TileModel> tilesDictionary, Tiletype chosenTileType, int sameSymbolAffinity);
        
    }
}
