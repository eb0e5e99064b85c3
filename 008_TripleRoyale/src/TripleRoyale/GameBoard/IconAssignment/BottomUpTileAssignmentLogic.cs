/*
 * Assigns tile types to untyped tiles by working from the leaf nodes of a TileGraph, consuming a
 * queue of types through a sliding window. AssignTileIcons holds up to MaxWindow upcoming types
 * and picks one at random. GetTileIdForChosenSymbol then chooses a leaf to receive it, the type is
 * written into the shared TileModel, that leaf is removed from the graph, and one more queued type
 * slides into the window. All choices come from the one PSRandom given to the constructor, so
 * changing the number or order of draws changes the board produced for a seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TripleRoyale.Tile;
using static TripleRoyale.Tile.TileUtility;
using UnityEngine;
using common_infra.Unity.lib;

namespace TripleRoyale.GameBoard.IconAssignment {
    public class BottomUpTileAssignmentLogic : ITileAssignmentLogic {
        private readonly PSRandom _psRandom;

        public BottomUpTileAssignmentLogic(PSRandom psRandom) {
            _psRandom = psRandom;
        }

        /// <summary>
        /// Runs until the queue is drained. Each entry's IterationIndex is compared with an
        /// assignment count that is never reset, so stage thresholds are cumulative. tileRack and
        /// matchPlusPlusLogic are not read here. MaxWindow must be at least 1, otherwise the window
        /// stays empty when the first pick indexes it.
        /// </summary>
        public void AssignTileIcons(TileGraph tileGraph,
            IReadOnlyDictionary<int, TileModel> tilesDictionary,
            IReadOnlyCollection<TileModel> tileRack,
            Queue<Tiletype> solutionQueue,
            TileAssignmentParams[] tileAssignmentParamsArray,
            bool matchPlusPlusLogic) {
            Debug.Log("Assigning tiles using bottomUp approach");
            List<Tiletype> tileTypesInWindow = new();
            int iterationIndex = 0;
            int assignmentParamsArrayIndex = 0;
            while (solutionQueue.Count > 0) {
                while (solutionQueue.Count > 0) {
                    // Example with MaxWindow 3 and queue A A A B B B: the window starts as A A A,
                    // and the refill after one pick makes it A A B, so B can be placed before the
                    // last A.
                    if (tileTypesInWindow.Count >= tileAssignmentParamsArray[assignmentParamsArrayIndex].MaxWindow) {
                        break;
                    }

                    tileTypesInWindow.Add(solutionQueue.Dequeue());
                }

                // Choose a random tile Type and assign
                do {
                    int index = _psRandom.GetNextInt(0, tileTypesInWindow.Count);
                    Tiletype chosenTileType = tileTypesInWindow[index];
                    int tileToBeAssignedId = -1;
                    // Tiles that already carry a type, such as hard-coded symbols or the initial
                    // visible set, are dropped from the graph without using up the chosen window
                    // entry. The search then repeats until an untyped leaf comes back; without
                    // this, those tiles would be overwritten.
                    while (tileToBeAssignedId == -1) {
                        tileToBeAssignedId = GetTileIdForChosenSymbol(tileGraph, tilesDictionary, chosenTileType,
                            tileAssignmentParamsArray[assignmentParamsArrayIndex].SameSymbolAffinity);
                        if (tilesDictionary[tileToBeAssignedId].Tiletype != Tiletype.none) {
                            tileGraph.UpdateGraphPostRemovingLeafNode(tileToBeAssignedId);
                            tileToBeAssignedId = -1;
                        }
                    }

                    tilesDictionary[tileToBeAssignedId].Tiletype = chosenTileType;
                    tileGraph.UpdateGraphPostRemovingLeafNode(tileToBeAssignedId);
                    tileTypesInWindow.RemoveAt(index);
                    iterationIndex++;

                    // At stage end, leftover window entries go back ahead of the remaining queue
                    // in their current order, and the outer loop refills the window with the next
                    // entry's MaxWindow. The index stays on the last entry, so once that entry's
                    // threshold is passed, every further pick takes this branch.
                    if (iterationIndex >= tileAssignmentParamsArray[assignmentParamsArrayIndex].IterationIndex) {
                        if (tileTypesInWindow.Count > 0) {
                            tileTypesInWindow.AddRange(solutionQueue);
                            solutionQueue = new Queue<Tiletype>(tileTypesInWindow);
                            tileTypesInWindow.Clear();
                        }

                        assignmentParamsArrayIndex =
                            Math.Clamp(assignmentParamsArrayIndex + 1, 0, tileAssignmentParamsArray.Length - 1);
                        break;
                    }

                    if (solutionQueue.Count > 0) {
                        tileTypesInWindow.Add(solutionQueue.Dequeue());
                    }
                } while (tileTypesInWindow.Count > 0 || solutionQueue.Count > 0);
            }
        }

        /// <summary>
        /// Picks the leaf for chosenTileType. The roll times 100 is compared with
        /// sameSymbolAffinity: a roll of 0.42 gives 42, which is below 60, so only eligible leaves
        /// are considered. Eligible leaves are those with no immediate children, or with an
        /// immediate child already of chosenTileType. If the roll misses or no leaf qualifies, any
        /// leaf is drawn. The roll is drawn on every call.
        /// </summary>
        public int GetTileIdForChosenSymbol(TileGraph tileGraph,
            IReadOnlyDictionary<int, TileModel> tilesDictionary,
            Tiletype chosenTileType,
            int sameSymbolAffinity) {
            int tileIdToBeAssigned = -1;
            bool foundEligibleTilesForChosenTileType = false;

            // SameSymbolAffinity refers to the probability to pick an eligible tile when a suitable tile for the chosen tileType exists. 
            if (_psRandom.GetNextDouble() * 100 < sameSymbolAffinity) {
                HashSet<int> eligibleTileIdsForChosenTileType = new();
                foreach (int leafNodeId in tileGraph.LeafNodes) {
                    List<int> immediateChildren = tilesDictionary[leafNodeId].TileDynamicData
                        .ImmediateChildrenDynamicList;
                    // A leaf node that has no children is always eligible to be picked up
                    if (immediateChildren.Count == 0) {
                        eligibleTileIdsForChosenTileType.Add(leafNodeId);
                    } else {
                        //A leaf node is eligible if any one of the immediate children has the tileType value of the entry in the window
                        foreach (int childId in immediateChildren) {
                            if (tilesDictionary[childId].Tiletype != chosenTileType) {
                                continue;
                            }

                            eligibleTileIdsForChosenTileType.Add(leafNodeId);
                            break;
                        }
                    }
                }

                //If there are eligible tiles to choose from, pick one at random.
                if (eligibleTileIdsForChosenTileType.Count > 0) {
                    foundEligibleTilesForChosenTileType = true;
                    int index = _psRandom.GetNextInt(0, eligibleTileIdsForChosenTileType.Count);
                    tileIdToBeAssigned = eligibleTileIdsForChosenTileType.ElementAt(index);
                }
            }

            if (!foundEligibleTilesForChosenTileType) {
                int index = _psRandom.GetNextInt(0, tileGraph.LeafNodes.Count);
                tileIdToBeAssigned = tileGraph.LeafNodes.ElementAt(index);
            }

            return tileIdToBeAssigned;
        }
    }
}
