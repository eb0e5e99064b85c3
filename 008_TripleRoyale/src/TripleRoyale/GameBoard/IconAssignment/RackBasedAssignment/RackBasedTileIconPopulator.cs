/*
 * Assigns symbols to board tiles by walking the tile graph's roots while tracking a simulated
 * rack. The rack grows by one per assigned tile and drops by three when a symbol reaches three
 * copies. Each step either reuses a symbol already in the rack, with a chance that rises with rack
 * size according to the current difficulty band, or draws a symbol from a pool of new ones. Bands
 * come from LevelDifficultyConfigManager's preset list, and each covers a cumulative percentage of
 * tiles. Symbols come from the solution queue's counts or, when UseSymbolsFromConfig is off, from
 * any tile type placed in threes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common_infra.Unity.lib;
using Data.ConfigData.BaseClasses;
using ObsaRio.DependencyManagement;
using TripleRoyale.Tile;
using static TripleRoyale.Tile.TileUtility;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace TripleRoyale.GameBoard.IconAssignment.RackBasedAssignment
{
    public class RackBasedTileIconPopulator : ITileAssignmentLogic
    {
        /// <summary>
        /// At 0 the product in AssignTileIcons is 0, so randomRootNodes stays null and
        /// GetNextTileId always picks straight from the graph's roots.
        /// </summary>
        private const float LAYER_WISE_TILE_DISTRIBUTION_PERCENTAGE = 0f;
        private const int INITIAL_SET_SYMBOL_COUNT = 4;
        /// <summary>
        /// Share of the board, with matchPlusPlusLogic on, during which new symbols come only from
        /// the four-symbol initial set; 60 tiles give 9.
        /// </summary>
        private const float INITIAL_SET_TILES_PERCENTAGE = 0.15f;
        private const int MAX_COUNT_OF_SYMBOL = 3;
        private readonly PSRandom _psRandom;
        private readonly BaseLevelConfigData _levelConfigData;
        private readonly LevelDifficultyConfigManager _levelDifficultyConfigManager;
        private readonly int _difficultyPreset;
        /// <summary>
        /// Last initial set built with matchPlusPlusLogic, kept for GetMatchPlusInitialSet; it is
        /// empty until then.
        /// </summary>
        private HashSet<Tiletype> _matchPlusInitialSet;

        public RackBasedTileIconPopulator(BaseLevelConfigData levelConfigData, PSRandom psRandom, int difficultyPreset)
        {
            _levelConfigData = levelConfigData;
            _psRandom = psRandom;
            _levelDifficultyConfigManager = DependencyProvider.GetInstanceAsSingle<LevelDifficultyConfigManager>();
            _difficultyPreset = difficultyPreset;
            _matchPlusInitialSet = new HashSet<Tiletype>();
        }

        /// <summary>
        /// Given a list, draws from it and refills it from the graph's roots when it runs dry.
        /// Given null, picks a random root, and roots that already carry a symbol are removed from
        /// the graph until an untyped one turns up. The chosen tile is always removed from the
        /// graph; -1 means no untyped root was left.
        /// </summary>
        private int GetNextTileId(List<int> rootNodes, TileGraph tileGraph, IReadOnlyDictionary<int, TileModel> tileDictionary)
        {
            if (rootNodes != null)
            {
                if (rootNodes.Count == 0)
                    rootNodes = new List<int>(tileGraph.RootNodes);
                var index = _psRandom.GetNextInt(0, rootNodes.Count);
                var chosenTileId = rootNodes.ElementAt(index);
                rootNodes.RemoveAt(index);
                tileGraph.UpdateGraphPostRemovingRootNode(chosenTileId);
                return chosenTileId;
            }

            if (tileGraph.RootNodes.Count > 0)
            {
                var index = _psRandom.GetNextInt(0, tileGraph.RootNodes.Count);
                var chosenTileId = tileGraph.RootNodes.ElementAt(index);
                
                while (tileDictionary[chosenTileId].Tiletype != Tiletype.none)
                {
                    tileGraph.UpdateGraphPostRemovingRootNode(chosenTileId);
                    if (tileGraph.RootNodes.Count > 0)
                    {
                        index = _psRandom.GetNextInt(0, tileGraph.RootNodes.Count);
                        chosenTileId = tileGraph.RootNodes.ElementAt(index);
                    }
                    else
                    {
                        return -1;
                    }
                }
                tileGraph.UpdateGraphPostRemovingRootNode(chosenTileId);
                return chosenTileId;
            }

            return -1;
        }

        private bool CheckIfForcedSymbolsNeeded(int rackSize, Dictionary<Tiletype, int> rackMap)
        {
            return false;
        }

        private int GetSymbolCountInMap(Dictionary<Tiletype, int> symbolMap)
        {
            // Total copies still owed across all symbols; for example, {A:2, B:1} gives 3.
            return symbolMap.Sum(kvp => kvp.Value);
        }

        private void LogRackState(int currentTile, Tiletype chosenSymbol, Dictionary<Tiletype, int> rackMap)
        {
            Debug.Log($"Chosen symbol {chosenSymbol.ToString()} for tile {currentTile}");
            // Expands counts into repeated names, so {A:2, B:1} logs as A, A, B.
            var symbolsList = string.Join(", ", rackMap.Keys.SelectMany(key => Enumerable.Repeat(key.ToString(), rackMap[key])));
            Debug.Log($"Current rack state: {symbolsList}");
        }

        public void AssignTileIcons(TileGraph tileGraph, IReadOnlyDictionary<int, TileModel> tilesDictionary,
            IReadOnlyCollection<TileModel> tileRack, Queue<Tiletype> solutionQueue, TileAssignmentParams[]  tileAssignmentParamsArray,
            bool matchPlusPlusLogic)
        {
            var tileCountInBoard = tilesDictionary.Keys.Count();
            var useSymbolFromConfig = _levelDifficultyConfigManager.UseSymbolsFromConfig;
            var availableSymbolCount = new Dictionary<Tiletype, int>();
            
            // How many copies of each symbol must be placed, counted from the solution queue.
            foreach (var tileType in solutionQueue)
            {
                if (!availableSymbolCount.ContainsKey(tileType))
                    availableSymbolCount.Add(tileType, 0);
                availableSymbolCount[tileType]++;
            }

            var availableSymbols = new HashSet<Tiletype>(availableSymbolCount.Keys);
            var rackMap = new Dictionary<Tiletype, int>();
            var rackSymbols = new HashSet<Tiletype>();
            // Seeds the rack from tiles already in it and ignores types the solution does not
            // contain; currentRackSize still starts at 0.
            foreach (var tileModel in tileRack)
            {
                var tileType = tileModel.Tiletype;
                if (!availableSymbolCount.ContainsKey(tileType))
                    continue;

                if (!rackMap.ContainsKey(tileType))
                    rackMap.Add(tileType, 0);
                rackMap[tileType] += 1;
                rackSymbols.Add(tileType);
            }

            var placedSymbols = new HashSet<Tiletype>();
            var currentRackSize = 0;

            // In free mode any tile type except none and eventStar may be used, and rack symbols
            // count as already placed. Only the copies that complete the rack's triples are owed,
            // so a symbol with 1 in the rack owes 2.
            if (!useSymbolFromConfig)
            {
                availableSymbolCount = new Dictionary<Tiletype, int>();
                availableSymbols = new HashSet<Tiletype>((Tiletype[])Enum.GetValues(typeof(Tiletype)));
                availableSymbols.Remove(Tiletype.none);
                availableSymbols.Remove(Tiletype.eventStar);
                placedSymbols.UnionWith(rackSymbols);
                foreach (var kvp in rackMap)
                {
                    availableSymbolCount.Add(kvp.Key, 3 - kvp.Value);
                }
            }
            

            var matchPlusInitialSet = new HashSet<Tiletype>(availableSymbols);
            // Narrows the new-symbol pool to four random symbols. The copy kept in
            // _matchPlusInitialSet is unaffected by later edits to the local set.
            if (matchPlusPlusLogic)
            {
                while (matchPlusInitialSet.Count > INITIAL_SET_SYMBOL_COUNT)
                {
                    matchPlusInitialSet.Remove(
                        matchPlusInitialSet.ElementAt(_psRandom.GetNextInt(0, matchPlusInitialSet.Count)));
                }

                _matchPlusInitialSet = new HashSet<Tiletype>(matchPlusInitialSet);
            }

            List<int> randomRootNodes = null;
            var populateRandomTileCount = tileCountInBoard * LAYER_WISE_TILE_DISTRIBUTION_PERCENTAGE;

            if (populateRandomTileCount > 0)
            {
                randomRootNodes = new List<int>();
            }

            // Fractional: 50 tiles give 7.5, so the wider pool opens once tileIndex reaches 8.
            var avoidInitialSetTileCount = tileCountInBoard * INITIAL_SET_TILES_PERCENTAGE;
            if (!matchPlusPlusLogic)
                avoidInitialSetTileCount = 0;

            // Bands come from the preset at the constructor's index, not from the manager's chosen
            // preset.
            var difficultyRangeConfigs = _levelDifficultyConfigManager.presetConfigs[_difficultyPreset].levelDifficultyConfigs;
            var tileIndex = 1; // Start from 1 to tileCountInBoard
            var configIndex = -1;
            var percentileIndex = 0;
            LevelDifficultyRangeConfig chosenRange = null;


            // Stops when every tile is indexed, the bands run out or the graph has no roots. A -1
            // tile id only comes with no roots left, so it ends the loop at the next check.
            while (tileIndex <= tileCountInBoard && configIndex < difficultyRangeConfigs.Count && tileGraph.RootNodes.Count > 0)
            {
                if (tileIndex > percentileIndex || chosenRange == null)
                {
                    configIndex++;
                    // Bands are cumulative, and percentileIndex is the band's last tile index: 60
                    // tiles with an upper bound of 30 give 18, so tile 19 moves to the next band.
                    // For every tile to be covered, the last band's upper bound has to reach 100.
                    percentileIndex = (int)Mathf.Floor(tileCountInBoard *
                                                       difficultyRangeConfigs[configIndex].tilePercentageRange.second /
                                                       100f);
                    chosenRange = _levelDifficultyConfigManager.GetDifficultyRangeConfig(difficultyRangeConfigs[configIndex].difficulty);
                } 
                var chosenTileId = GetNextTileId(randomRootNodes, tileGraph, tilesDictionary);

                if (chosenTileId != -1)
                {
                    var chosenSymbol = Tiletype.none;

                    if (CheckIfForcedSymbolsNeeded(currentRackSize, rackMap))
                    {
                        var pairedSymbols = new HashSet<Tiletype>();
                        for (int i = 2; i > 0; i--)
                        {
                            foreach (var kvp in rackMap)
                            {
                                if (kvp.Value == i)
                                {
                                    pairedSymbols.Add(kvp.Key);
                                }
                            }

                            if (pairedSymbols.Count > 0)
                            {
                                chosenSymbol =
                                    pairedSymbols.ElementAt(_psRandom.GetNextInt(0, pairedSymbols.Count));
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The chance of reusing a rack symbol rises linearly across rackRange.
                        // With probabilityRange 20 to 80 and rackRange 0 to 6, the slot is 10
                        // (integer division), so a rack of 2 gives (20 + 10 * 3) / 100 = 0.5. The
                        // added part is clamped to 0 to 100.
                        var probabilitySlotCount = (chosenRange.probabilityRange.second - chosenRange.probabilityRange.first) /
                                                   (chosenRange.rackRange.second - chosenRange.rackRange.first);
                        var probability = (chosenRange.probabilityRange.first +
                                          Mathf.Clamp(
                                              probabilitySlotCount *
                                              (currentRackSize + 1 - chosenRange.rackRange.first), 0, 100))/100f;
                        // With no symbol in the rack, only a new one can be drawn.
                        if (rackSymbols.Count == 0)
                        {
                            probability = 0f; // force adding a symbol
                        }
                        else if (matchPlusInitialSet.Count == 0) 
                        {
                            // With the new-symbol pool empty, reuse is forced, unless free mode
                            // still has placed symbols to recycle into the pool below.
                            if (useSymbolFromConfig || (placedSymbols.Count == 0))
                            {
                                probability = 1f; // force adding a new symbol
                            }
                        }

                        // In free mode, once the owed copies fill all remaining tiles (10 owed
                        // with 10 tiles left), reuse is forced so that every started triple can be
                        // finished.
                        if (!useSymbolFromConfig && GetSymbolCountInMap(availableSymbolCount) >= tileCountInBoard - tileIndex + 1)
                        {
                            probability = 1f; // force adding a new symbol
                        }

                        // A draw at or below the probability reuses a random rack symbol;
                        // otherwise a new one comes from the pool.
                        if (_psRandom.GetNextDouble() <= probability)
                        {
                            chosenSymbol = rackSymbols.ElementAt(_psRandom.GetNextInt(0, rackSymbols.Count)); //addInExistingSymbolPool
                        }
                        else
                        {
                            // Free mode recycles: the emptied pool becomes the set of symbols
                            // placed so far, and tracking of placed symbols starts afresh.
                            if (!useSymbolFromConfig && matchPlusInitialSet.Count == 0)
                            {
                                matchPlusInitialSet = placedSymbols;
                                placedSymbols = new HashSet<Tiletype>();
                            }
                            chosenSymbol = matchPlusInitialSet.ElementAt(_psRandom.GetNextInt(0, matchPlusInitialSet.Count)); //addANewtile
                        }

                        
                    }
                    
                    tilesDictionary[chosenTileId].Tiletype = chosenSymbol;
                    currentRackSize++;
                    rackSymbols.Add(chosenSymbol);
                    matchPlusInitialSet.Remove(chosenSymbol);
                    placedSymbols.Add(chosenSymbol);
                    
                    if (availableSymbolCount.ContainsKey(chosenSymbol))
                    {
                        availableSymbolCount[chosenSymbol] -= 1;
                    } else
                    {
                        if (!useSymbolFromConfig)
                        {
                            // In free mode a symbol seen for the first time starts a triple, so
                            // two more copies are owed.
                            availableSymbolCount[chosenSymbol] = 2;
                        }
                    }

                    if (availableSymbolCount.ContainsKey(chosenSymbol) && availableSymbolCount[chosenSymbol] == 0)
                    {
                        availableSymbolCount.Remove(chosenSymbol);
                        // Every copy is placed, so the rack may not offer it again; hard-coded
                        // tiles can leave it there short of three.
                        rackSymbols.Remove(chosenSymbol);
                    }
                    if (!rackMap.ContainsKey(chosenSymbol))
                        rackMap.Add(chosenSymbol, 0);
                    rackMap[chosenSymbol] += 1;

                    // Three copies clear from the rack and free three slots.
                    if (rackMap[chosenSymbol] == MAX_COUNT_OF_SYMBOL)
                    {
                        rackMap.Remove(chosenSymbol);
                        rackSymbols.Remove(chosenSymbol);
                        currentRackSize -= MAX_COUNT_OF_SYMBOL;
                        // In config mode, a symbol with copies still owed goes back into the
                        // new-symbol pool; for example, 6 copies in the solution leave 3 owed
                        // after its first triple.
                        if ((availableSymbolCount.ContainsKey(chosenSymbol)) && useSymbolFromConfig)
                        {
                            matchPlusInitialSet.Add(chosenSymbol);
                        }
                    }

                    tileIndex++;

                    // With populateRandomTileCount at 0, this holds from the first tile on.
                    if (tileIndex > populateRandomTileCount)
                    {
                        randomRootNodes = null;
                    }

                    // Runs once: after the initial share of tiles, the pool widens to every symbol
                    // still usable, minus those in the rack. In free mode that is every symbol not
                    // yet placed; in config mode, every symbol with copies owed.
                    if (avoidInitialSetTileCount > 0 && tileIndex > avoidInitialSetTileCount)
                    {
                        if (!useSymbolFromConfig)
                        {
                            matchPlusInitialSet = new HashSet<Tiletype>(availableSymbols);
                            matchPlusInitialSet.ExceptWith(placedSymbols);
                        }
                        else
                        {
                            matchPlusInitialSet = new HashSet<Tiletype>(availableSymbolCount.Keys);
                        }
                        matchPlusInitialSet.ExceptWith(rackSymbols);
                        avoidInitialSetTileCount = 0;
                    }
                }
            }
        }
        
        public HashSet<Tiletype> GetMatchPlusInitialSet()
        {
            // Empty unless an AssignTileIcons call has run with matchPlusPlusLogic.
            return _matchPlusInitialSet;
        }

        public int GetTileIdForChosenSymbol(TileGraph tileGraph, IReadOnlyDictionary<int, TileModel> tilesDictionary,
            Tiletype chosenTileType, int sameSymbolAffinity)
        {
            // This populator picks tiles through GetNextTileId rather than per symbol.
            throw new NotSupportedException();
        }
    }
}
