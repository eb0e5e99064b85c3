/*
 * Assigns solution symbols to tiles from the top of the tile graph down. A window of upcoming
 * symbols from the solution queue is kept. Each step picks a random symbol from the window and
 * places it on a root tile, preferring, by SameSymbolAffinity, roots whose immediate parent holds
 * that symbol. The tile is then removed from the graph and the window is topped up.
 * TileAssignmentParams entries take over in turn at their IterationIndex, changing the window size
 * and affinity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TripleRoyale.Tile;
using static TripleRoyale.Tile.TileUtility;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace TripleRoyale.GameBoard.IconAssignment
{
    public class TopDownTileAssignmentLogic : ITileAssignmentLogic
    {
        private readonly common_infra.Unity.lib.PSRandom _psRandom;

        public TopDownTileAssignmentLogic(common_infra.Unity.lib.PSRandom psRandom)
        {
            _psRandom = psRandom;
        }

        public void AssignTileIcons(TileGraph tileGraph, IReadOnlyDictionary<int, TileModel> tilesDictionary,
            IReadOnlyCollection<TileModel> tileRack, Queue<Tiletype> solutionQueue,
            TileAssignmentParams[] tileAssignmentParamsArray, bool matchPlusPlusLogic)
        {
            Debug.Log("Assigning tiles using topdown approach");
            var copySolution = new List<Tiletype>();
            var index = 0;
            var currentAssignmentIndex = 0;

            while (solutionQueue.Count > 0)
            {
                // Fills the window up to the current entry's MaxWindow.
                while (solutionQueue.Count > 0 && copySolution.Count < tileAssignmentParamsArray[currentAssignmentIndex].MaxWindow)
                {
                    copySolution.Add(solutionQueue.Dequeue());
                }

                while (solutionQueue.Count > 0 || copySolution.Count > 0)
                {
                    // A random pick from the window lets symbols land out of queue order.
                    var randomIndex = _psRandom.GetNextInt(0, copySolution.Count);
                    var chosenTileType = copySolution[randomIndex];
                    var chosenTileId = -1;

                    while (chosenTileId == -1)
                    {
                        chosenTileId = GetTileIdForChosenSymbol(tileGraph, tilesDictionary, chosenTileType,
                            tileAssignmentParamsArray[currentAssignmentIndex].SameSymbolAffinity);
                        // Roots that already carry a symbol are dropped from the graph and another
                        // is tried.
                        if (tilesDictionary[chosenTileId].Tiletype != Tiletype.none)
                        {
                            tileGraph.UpdateGraphPostRemovingRootNode(chosenTileId);
                            chosenTileId = -1;
                        }
                    }

                    tilesDictionary[chosenTileId].Tiletype = chosenTileType;
                    tileGraph.UpdateGraphPostRemovingRootNode(chosenTileId);
                    copySolution.RemoveAt(randomIndex);
                    index++;

                    // index counts every placed tile. At the current entry's IterationIndex, the
                    // unplaced window goes back in front of the rest of the queue, and the next
                    // entry, clamped to the last, refills the window with its own MaxWindow. Past
                    // the last entry's threshold, every placement rebuilds the window this way.
                    if (index >= tileAssignmentParamsArray[currentAssignmentIndex].IterationIndex)
                    {
                        if (copySolution.Count > 0)
                        {
                            copySolution.AddRange(solutionQueue);
                            solutionQueue = new Queue<Tiletype>(copySolution);
                            copySolution.Clear();
                        }

                        currentAssignmentIndex = Math.Clamp(currentAssignmentIndex + 1, 0, tileAssignmentParamsArray.Length - 1);
                        break;
                    }

                    // Tops the window up by one, so its size holds steady while the queue lasts.
                    if (solutionQueue.Count > 0)
                    {
                        copySolution.Add(solutionQueue.Dequeue());
                    }
                }
            }
        }


        public int GetTileIdForChosenSymbol(TileGraph tileGraph, IReadOnlyDictionary<int, TileModel> tilesDictionary,
            Tiletype chosenTileType, int sameSymbolAffinity)
        {
            var chosenTileId = -1;
            var sameSymbolAffinityReached = false;

            // SameSymbolAffinity works as a percentage: the random double scaled by 100 must fall
            // below it.
            if (_psRandom.GetNextDouble() * 100 < sameSymbolAffinity)
            {
                var chosenTileCandidates = new HashSet<int>();

                foreach (var tileId in tileGraph.RootNodes)
                {
                    var immediateParentList = tilesDictionary[tileId].TileDynamicData.ImmediateParentDynamicList;

                    // Roots with no immediate parents always qualify.
                    if (immediateParentList.Count == 0)
                    {
                        chosenTileCandidates.Add(tileId);
                        continue;
                    }

                    foreach (var parentTileId in immediateParentList)
                    {
                        if (tilesDictionary[parentTileId].Tiletype != chosenTileType) continue;
                        chosenTileCandidates.Add(tileId);
                        break;
                    }
                }

                if (chosenTileCandidates.Count > 0)
                {
                    sameSymbolAffinityReached = true;
                    var index = _psRandom.GetNextInt(0, chosenTileCandidates.Count);
                    chosenTileId = chosenTileCandidates.ElementAt(index);
                }
            }

            // Without affinity, or with no candidate, any root is picked at random.
            if (!sameSymbolAffinityReached)
            {
                var index = _psRandom.GetNextInt(0, tileGraph.RootNodes.Count);
                chosenTileId = tileGraph.RootNodes.ElementAt(index);
            }

            return chosenTileId;
        }
    }
}
