/*
 * Base class that drives one tile-type assignment pass and marks golden tiles. A subclass must
 * call Initialise with a PSRandom before AssignTileIcons. AssignTileIcons builds a TileGraph from
 * the tiles, writes hard-coded symbols from LevelConfigData and strips them from the solution
 * queue, and records tracking data outside solver runs. It then hands the graph and queue to the
 * strategy chosen by TilePopulationLogic. Top-down and bottom-up first get three tiles placed on
 * root nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.ConfigData.BaseClasses;
using Newtonsoft.Json;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard.IconAssignment.RackBasedAssignment;
using TripleRoyale.Tile;
using TripleRoyale.Tile.Overrides;
using TripleRoyale.Tile.Overrides.GoldenTile;
using TripleRoyale.Tile.Overrides.HardCodedSymbol;
using static TripleRoyale.Tile.TileUtility;
using UnityEngine;
using common_infra.Unity.lib;

namespace TripleRoyale.GameBoard.IconAssignment
{
    public class TileAssignmentHelper
    {
        /// <summary>
        /// Set by Initialise; while it is false, AssignTileIcons logs an error and assigns nothing.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Strategies are created on first use in AssignTileIcons and reused on later calls. They
        /// keep the PSRandom (and, for the rack-based one, the config and preset) current when they
        /// were built, so a later Initialise does not reach them.
        /// </summary>
        private ITileAssignmentLogic _topDownTileAssignmentLogic;
        private ITileAssignmentLogic _bottomUpTileAssignmentLogic;
        private RackBasedTileIconPopulator _rackBasedSymbolDistributionLogic;
        private PSRandom _psRandom;

        /// <summary>
        /// Set by the subclass; read for hard-coded overrides and handed to the rack-based strategy
        /// when it is built.
        /// </summary>
        protected BaseLevelConfigData LevelConfigData;
        
        private int _difficultyPreset;
        
        private DelayedDependencyBinder _delayedDependencyBinder;
        private TileRegistry _tileRegistry;
        
        private TilePopulationLogic _tilePopulationLogic;


        protected TileAssignmentHelper()
        {
            _isInitialized = false;
            _delayedDependencyBinder = DependencyProvider.GetInstanceAsSingle<DelayedDependencyBinder>();
        }

        protected void Initialise(PSRandom psRandom)
        { 
            _isInitialized = true;
            _psRandom = psRandom;
        }

        protected void AssignTileIcons(
            IReadOnlyDictionary<int, TileModel> tilesDictionary,
            IReadOnlyCollection<TileModel> tileRack,
            Queue<Tiletype> solutionQueue,
            int difficultyPreset,
            TileAssignmentParams[] tileAssignmentParamsArray,
            TilePopulationLogic tilePopulationLogic,
            bool isRunningSolver,
            bool assigningTilesOnShuffle = false)
        {
            if (!_isInitialized)
            {
                Debug.LogError("PLEASE INITIALISE THIS WITH A PS RANDOM.");
                return;
            }
            // The graph is built before hard-coded symbols are written, so those tiles remain
            // nodes. The top-down and bottom-up strategies skip them because their type is no
            // longer none.
            TileGraph tileGraph = TileUtility.CreateGraphFromTiles(tilesDictionary);
            
            _tilePopulationLogic = tilePopulationLogic;
            
            if (!assigningTilesOnShuffle)
            {
                // solutionQueue is passed by ref and replaced with the filtered queue, so every
                // strategy below receives it without the hard-coded entries.
                AssignTileIconsForHardCodedSymbol(tilesDictionary, ref solutionQueue);    
            }
            
            if (!isRunningSolver){
                GameEvents.TrackCustomKey("diff_preset", difficultyPreset.ToString());
                GameEvents.TrackCustomKey("level_seed", TrackingUtils.GetCurrentLevelSeed().ToString());
                GameEvents.TrackCustomKey("algo_version", tilePopulationLogic.ToString());
                
                Track.TrackCounter("puzzle", 
                    TrackingUtils.GetPackPuzzleId(), TrackingUtils.GetSeedIdAttemptNumber(), 
                    "algo_version", 
                    ((int)tilePopulationLogic).ToString(), 
                    difficultyPreset.ToString());   
            }
            
            // A TilePopulationLogic value not listed here leaves only the hard-coded symbols
            // assigned.
            switch (tilePopulationLogic)
            {
                case TilePopulationLogic.TopDown:
                    // The strategy then continues on the same graph and queue, with the initial
                    // tiles already removed from the graph and their types taken from the front of
                    // the queue.
                    AssignInitialSetsForVisibleMatch(ref tileGraph, tilesDictionary, solutionQueue);
                    if (_topDownTileAssignmentLogic == null)
                    {
                        _topDownTileAssignmentLogic = new TopDownTileAssignmentLogic(_psRandom);
                    }
                    _topDownTileAssignmentLogic.AssignTileIcons(tileGraph, tilesDictionary, tileRack, solutionQueue, tileAssignmentParamsArray, false);
                    break;
                case TilePopulationLogic.BottomUp:
                   
                    AssignInitialSetsForVisibleMatch(ref tileGraph, tilesDictionary, solutionQueue);
                    if (_bottomUpTileAssignmentLogic == null)
                    {
                        _bottomUpTileAssignmentLogic = new BottomUpTileAssignmentLogic(_psRandom);
                    }
                    _bottomUpTileAssignmentLogic.AssignTileIcons(tileGraph, tilesDictionary, tileRack, solutionQueue, tileAssignmentParamsArray, false);
                    break;
                case TilePopulationLogic.RackBasedSymbolAllocation:
                    if (_rackBasedSymbolDistributionLogic == null)
                    {
                        _rackBasedSymbolDistributionLogic = new RackBasedTileIconPopulator(LevelConfigData, _psRandom, difficultyPreset);
                    }
                    // Rack-based assignment gets no params array; the two rack cases differ only
                    // in the final flag.
                    _rackBasedSymbolDistributionLogic.AssignTileIcons(tileGraph, tilesDictionary, tileRack, solutionQueue, null, false);
                    break;
                case TilePopulationLogic.RackBasedSymbolAllocationWithMatchPlusPlus:
                    if (_rackBasedSymbolDistributionLogic == null)
                    {
                        _rackBasedSymbolDistributionLogic = new RackBasedTileIconPopulator(LevelConfigData, _psRandom, difficultyPreset);
                    }
                    _rackBasedSymbolDistributionLogic.AssignTileIcons(tileGraph, tilesDictionary, tileRack, solutionQueue, null, true);
                    break;
            }
        }

        /// <summary>
        /// Chooses one type to make golden and adds a GoldenTileOverride(3) to every registry tile
        /// of that type, returning those tiles. Among the types of the tiles whose ids key
        /// tileInitialized, the most frequent wins. Types with more than three playable tiles in
        /// the play area are ignored, and so is eventStar.
        /// </summary>
        public List<Tile.Tile> AssignTileIconsForGoldenTile(Dictionary<int, Tile.Tile> tileInitialized)
        {
            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            Dictionary<Tiletype, List<Tile.Tile>> tileListFromTileTypeInPlayArea = _tileRegistry.GetPlayableTileListFromTileTypeInPlayArea();
            Dictionary<Tiletype, int> playableTilesToBeDestroyedFromEachTileType = new Dictionary<Tiletype, int>();
            Tiletype goldenTileType = Tiletype.none;
            foreach (Tiletype tiletype in tileListFromTileTypeInPlayArea.Keys)
            {
                if (!playableTilesToBeDestroyedFromEachTileType.ContainsKey(tiletype))
                {
                    playableTilesToBeDestroyedFromEachTileType.Add(tiletype, 0);
                }
                // Fallback: the last type enumerated from the play-area map, kept when no tile
                // passes the filters; with an empty map it stays none.
                goldenTileType = tiletype;
                playableTilesToBeDestroyedFromEachTileType[tiletype] = tileListFromTileTypeInPlayArea[tiletype].Count;
            }
            
            Dictionary<Tiletype, int> rackTileCount = new Dictionary<Tiletype, int>();
            int maxCount = 0;
            foreach (int key in tileInitialized.Keys)
            {
                Tiletype tiletype = _tileRegistry.GetTileFromTileId(key).GetTileType();
                if (playableTilesToBeDestroyedFromEachTileType.ContainsKey(tiletype) && playableTilesToBeDestroyedFromEachTileType[tiletype] > 3)
                {
                    continue;
                }

                if (tiletype == Tiletype.eventStar)
                {
                    continue;
                    
                }
                if (!rackTileCount.ContainsKey(tiletype))
                {
                    rackTileCount.Add(tiletype, 0);
                }

                rackTileCount[tiletype]++;
                // The strict comparison lets the first type to reach a new maximum keep it. For A,
                // B, B, A, B reaches 2 first and is chosen.
                if (maxCount < rackTileCount[tiletype])
                {
                    maxCount = rackTileCount[tiletype];
                    goldenTileType = tiletype;
                }
            }
            
            List<Tile.Tile> goldenTileList = _tileRegistry.GetAllTilesWithSameTileType(goldenTileType);
            foreach (Tile.Tile tile in goldenTileList)
            {
                GoldenTileOverride goldenTileOverride = new GoldenTileOverride(3);   
                tile.AddOverrideToList(goldenTileOverride);
            }

            return goldenTileList;
        }

        /// <summary>
        /// Writes each HardCodedSymbol override's type into its tile, then drops one queue entry of
        /// that type per written tile, earliest first, keeping the others in order. Example: two
        /// tiles hard-coded to A turn queue A B A A C into B A C. Every override key must exist in
        /// tilesDictionary. Counts left over, when the queue has too few entries of a type, are
        /// dropped without error.
        /// </summary>
        private void AssignTileIconsForHardCodedSymbol(IReadOnlyDictionary<int, TileModel> tilesDictionary, ref Queue<Tiletype> solutionQueue)
        {
            if (LevelConfigData.Overrides == null)
            {
                return;
            }
            
            Dictionary<Tiletype, int> hardCodedTileCount = new();
            
            foreach (var tileIdOverridePair in LevelConfigData.Overrides)
            {
                int tileId = tileIdOverridePair.Key;
                var overrides = tileIdOverridePair.Value;
                foreach (var overrideValue in overrides)
                {
                    // A tile with several such overrides ends with the last one's type but is
                    // counted once per override.
                    if (overrideValue.OverrideType != OverrideType.HardCodedSymbol)
                    {
                        continue;
                    }

                    HardCodedSymbolOverride hardCodedSymbolOverride = overrideValue as HardCodedSymbolOverride;
                    if (hardCodedSymbolOverride == null)
                    {
                        continue;
                    }

                    var tileType = hardCodedSymbolOverride.Tiletype;
                    tilesDictionary[tileId].Tiletype = tileType;
                    if (hardCodedTileCount.ContainsKey(tileType))
                    {
                        hardCodedTileCount[tileType]++;
                    }
                    else
                    {
                        hardCodedTileCount.Add(tileType, 1);
                    }
                }
            }

            Queue<Tiletype> newSolutionQueue = new Queue<Tiletype>();
            foreach (var tileType in solutionQueue)
            {
                if (hardCodedTileCount.ContainsKey(tileType))
                {
                    hardCodedTileCount[tileType]--;
                    if (hardCodedTileCount[tileType] == 0)
                    {
                        hardCodedTileCount.Remove(tileType);
                    }
                }
                else
                {
                    newSolutionQueue.Enqueue(tileType);
                }
            }

            solutionQueue = newSolutionQueue;
        }

        /// <summary>
        /// Places up to three queued types on randomly chosen root nodes so a match is available at
        /// the start. With a queue built in triples, these form one set unless hard-coded filtering
        /// removed part of the front triple. Each visited root is removed from the graph. The outer
        /// loop takes a fresh snapshot of the roots when the current one is used up. Dequeue throws
        /// if the queue runs out before three are placed.
        /// </summary>
        private void AssignInitialSetsForVisibleMatch(ref TileGraph tileGraph, IReadOnlyDictionary<int, TileModel> tilesDictionary, Queue<Tiletype> solutionQueue)
        {
            int numberOfInitialTiles = 3;
            

            while (numberOfInitialTiles > 0 && tileGraph.RootNodes.Count > 0)
            {
                HashSet<int> tempRootNodeIdDirectionSet = new HashSet<int>(tileGraph.RootNodes);

                while (numberOfInitialTiles > 0 && tempRootNodeIdDirectionSet.Count > 0)
                {
                    
                    int nextExclusiveIndex = _psRandom.GetNextInt(0, tempRootNodeIdDirectionSet.Count);
                    int nodeId = tempRootNodeIdDirectionSet.ElementAt(nextExclusiveIndex);

                    // Already-typed roots, such as hard-coded ones, are removed from the graph
                    // without counting toward the three.
                    if (tilesDictionary[nodeId].Tiletype == Tiletype.none)
                    {
                        Tiletype tileType = solutionQueue.Dequeue();
                        tilesDictionary[nodeId].Tiletype = tileType;
                        numberOfInitialTiles--;
                    }
                    
                    tempRootNodeIdDirectionSet.Remove(nodeId);
                    tileGraph.UpdateGraphPostRemovingRootNode(nodeId);
                }
            }
        }
    }
}
