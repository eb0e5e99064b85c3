/*
 * Assigns tile types to untyped tiles by working from the root nodes of a TileGraph, mirroring the
 * bottom-up strategy, which works from leaves. AssignTileIcons keeps a window of upcoming queued
 * types and picks one at random. GetTileIdForChosenSymbol then chooses a root to receive it, the
 * type is written into the shared TileModel, that root is removed from the graph, and the next
 * queued type slides in. Every choice draws from the PSRandom given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TripleRoyale.Tile;
using static TripleRoyale.Tile.TileUtility;
using UnityEngine;
using common_infra.Unity.lib;

namespace TripleRoyale.GameBoard.IconAssignment
{
    public class TopDownTileAssignmentLogic : ITileAssignmentLogic
    {
        private readonly PSRandom _psRandom;

        public TopDownTileAssignmentLogic(PSRandom psRandom)
        {
            _psRandom = psRandom;
        }
        
        /// <summary>
        /// The outer body runs before the queue is checked, so the queue needs at least one entry
        /// on entry and each MaxWindow must be at least 1. Otherwise the first pick indexes an
        /// empty window. Thresholds are compared with an assignment count that is never reset.
        /// tileRack and matchPlusPlusLogic are not read.
        /// </summary>
        public void AssignTileIcons(TileGraph tileGraph, 
            IReadOnlyDictionary<int, TileModel> tilesDictionary, 
            IReadOnlyCollection<TileModel> tileRack, 
            Queue<Tiletype> solutionQueue, 
            TileAssignmentParams[] tileAssignmentParamsArray,
            bool matchPlusPlusLogic)
        {
            Debug.Log("Executing top down!");
            List<Tiletype> tileTypesInWindow = new();
            int iterationIndex = 0;
            int assignmentParamsArrayIndex = 0;

            do
            {
                while (solutionQueue.Count > 0)
                {
                    // Example: MaxWindow 2 and queue A A A B B B give window A A; after one pick
                    // the refill makes it A B, so B may be placed before the remaining A entries.
                    if (tileTypesInWindow.Count >= tileAssignmentParamsArray[assignmentParamsArrayIndex].MaxWindow)
                    {
                        break;
                    }
                    tileTypesInWindow.Add(solutionQueue.Dequeue());
                }
                
                // Choose a random tile Type and assign
                do
                {
                    int index = _psRandom.GetNextInt(0, tileTypesInWindow.Count);
                    Tiletype chosenTileType = tileTypesInWindow[index];
                    
                    int tileToBeAssignedId = -1;
                    // Already-typed roots, such as hard-coded tiles, are removed from the graph
                    // and the search repeats with the same chosen type until an untyped root is
                    // returned.
                    while (tileToBeAssignedId == -1)
                    {
                        tileToBeAssignedId = GetTileIdForChosenSymbol(tileGraph, tilesDictionary, chosenTileType, tileAssignmentParamsArray[assignmentParamsArrayIndex].SameSymbolAffinity);
                        if (tilesDictionary[tileToBeAssignedId].Tiletype != Tiletype.none)
                        {
                            tileGraph.UpdateGraphPostRemovingRootNode(tileToBeAssignedId);
                            tileToBeAssignedId = -1;
                        }
                    }
                    tilesDictionary[tileToBeAssignedId].Tiletype = chosenTileType;
                    tileGraph.UpdateGraphPostRemovingRootNode(tileToBeAssignedId);
                    tileTypesInWindow.RemoveAt(index);
                    iterationIndex++;

                    // Example with params (3, 80, 5) then (2, 50, 100): after five assignments,
                    // leftover window entries return to the front of the queue, and the outer loop
                    // refills a window of two with affinity 50. The index stops at the last entry,
                    // so past its threshold this branch is taken after every assignment.
                    if (iterationIndex >= tileAssignmentParamsArray[assignmentParamsArrayIndex].IterationIndex)
                    {
                        if (tileTypesInWindow.Count > 0)
                        {
                            tileTypesInWindow.AddRange(solutionQueue);
                            solutionQueue = new Queue<Tiletype>(tileTypesInWindow);
                            tileTypesInWindow.Clear();
                        }
                        
                        assignmentParamsArrayIndex = 
                            Math.Clamp(assignmentParamsArrayIndex+1, 0, tileAssignmentParamsArray.Length-1);
                        break;
                    }
                    // Keeps the window at its size while queued entries remain.
                    if (solutionQueue.Count > 0)
                    {
                        tileTypesInWindow.Add(solutionQueue.Dequeue());    
                    }
                    
                } while (tileTypesInWindow.Count > 0 || solutionQueue.Count > 0);
            } while (solutionQueue.Count > 0);
        }

        /// <summary>
        /// Chooses the root for chosenTileType. A roll times 100 below sameSymbolAffinity (for
        /// example 0.3 gives 30, below 50) limits the choice to eligible roots. Eligible roots are
        /// those with no immediate children, or with an immediate child already of chosenTileType.
        /// If the roll misses or none qualify, any root is drawn.
        /// </summary>
        public int GetTileIdForChosenSymbol(TileGraph tileGraph, 
            IReadOnlyDictionary<int, TileModel> tilesDictionary, 
            Tiletype chosenTileType,
            int sameSymbolAffinity)
        {
            int tileIdToBeAssigned = -1;
            bool foundEligibleTilesForChosenTileType = false;

            // SameSymbolAffinity refers to the probability to pick an eligible tile when a suitable tile for the chosen tileType exists. 
            if (_psRandom.GetNextDouble() * 100 < sameSymbolAffinity)
            {
                HashSet<int> eligibleTileIdsForChosenTileType = new();
                // A HashSet keeps each root once; the random index selects by the set's
                // enumeration order.
                foreach (int rootNodeId in tileGraph.RootNodes)
                {
                    List<int> immediateChildren = tilesDictionary[rootNodeId].TileDynamicData.ImmediateChildrenDynamicList;
                    
                    // A root node that has no children is always eligible to be picked up
                    if (immediateChildren.Count == 0)
                    {
                        eligibleTileIdsForChosenTileType.Add(rootNodeId);
                    }
                    else
                    {
                        //A root node is eligible if any one of the immediate children has the tileType value of the entry in the window
                        foreach (int childId in immediateChildren)
                        {
                            if (tilesDictionary[childId].Tiletype != chosenTileType)
                            {
                                continue;
                            }
                            eligibleTileIdsForChosenTileType.Add(rootNodeId);
                            break;
                        }
                    }
                }
            
                //If there are eligible tiles to choose from, pick one at random.
                if (eligibleTileIdsForChosenTileType.Count > 0)
                {
                    foundEligibleTilesForChosenTileType = true;
                    int index = _psRandom.GetNextInt(0, eligibleTileIdsForChosenTileType.Count);
                    tileIdToBeAssigned = eligibleTileIdsForChosenTileType.ElementAt(index);
                }
            }

            if (!foundEligibleTilesForChosenTileType)
            {
                // The fallback ignores chosenTileType and draws from all current roots.
                int index = _psRandom.GetNextInt(0, tileGraph.RootNodes.Count);
                tileIdToBeAssigned = tileGraph.RootNodes.ElementAt(index);
            }

            return tileIdToBeAssigned;
        }
    }
}
