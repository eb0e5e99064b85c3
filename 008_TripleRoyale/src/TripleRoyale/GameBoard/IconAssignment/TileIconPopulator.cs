/*
 * Seeds a PSRandom and turns the level's per-type icon counts into a queue of types in triples. It
 * then runs the inherited assignment with a single stage of window parameters. Afterwards, when a
 * new-symbol experiment applies, it remaps tile types for the current group. The same PSRandom
 * first builds the queue and then drives assignment, so both depend on the seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.ConfigData.BaseClasses;
using Managers;
using ObsaRio.DependencyManagement;
using TripleRoyale.Tile;
using UnityEngine;
using common_infra.Unity.lib;
using Tile = TripleRoyale.Tile.Tile;

namespace TripleRoyale.GameBoard.IconAssignment
{
    public class TileIconPopulator : TileAssignmentHelper
    {
        private const string NEW_SYMBOL_PER_CHAPTER_EXPERIMENT = "symbol_unlock";
        
        private readonly PSRandom _psRandom;
        private readonly LevelManager _levelManager;
        private readonly TilePopulationLogic _populationLogic;

        /// <summary>
        /// Preset and seed come from LevelManager after it reads the config; the level's own
        /// PopulationLogic is used.
        /// </summary>
        public TileIconPopulator(BaseLevelConfigData levelConfigData)
        {
            LevelConfigData = levelConfigData;
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _levelManager.SetDifficultyPresetAndSeed(LevelConfigData);
            
            _psRandom = new PSRandom(_levelManager.GetSelectedLevelChosenSeed());
            
            _populationLogic = LevelConfigData.PopulationLogic;
            Initialise(_psRandom);
        }
        
        /// <summary>
        /// Uses the given seed, preset and logic in place of those from the level config.
        /// </summary>
        public TileIconPopulator(BaseLevelConfigData levelConfigData, int seedToRun, int difficultyPreset, TilePopulationLogic tilePopulationLogic)
        {
            LevelConfigData = levelConfigData;
            
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _levelManager.SetDifficultyPreset(difficultyPreset);

            _psRandom = new PSRandom(seedToRun);
            
            _populationLogic = tilePopulationLogic;

            Initialise(_psRandom);
        }
        
        public void PopulateTileIcons(IReadOnlyDictionary<int, TileModel> tilesDictionary, bool isRunningSolver = false)
        {
            Queue<Tiletype> solutionQueue = GenerateSolveUsingConfigIcons();
            // Each entry types one tile, so the counts must sum to the tile count. The builder
            // rounds each count up to a multiple of three (4 gives 6 entries, 0 gives 3). On a
            // mismatch nothing is assigned.
            if (solutionQueue.Count != tilesDictionary.Count)
            {
                Debug.LogException(new Exception("incorrect config passed to generate icons for tiles"));
                return;
            }
            
            // IterationIndex is the full queue length, so the single stage lasts through every
            // entry the window strategies receive.
            TileAssignmentParams[] tileAssignmentParamsArray = {
                new TileAssignmentParams(
                    LevelConfigData.MaxWindow,
                    LevelConfigData.SameSymbolAffinity, 
                    solutionQueue.Count) 
            };

            AssignTileIcons(tilesDictionary, new List<TileModel>(), solutionQueue, 
                _levelManager.GetDifficultyPreset(), tileAssignmentParamsArray, _populationLogic, isRunningSolver);
            ApplyNewIconOverride(tilesDictionary);
        }

        /// <summary>
        /// Builds the queue in triples, choosing each triple's type at random while barring the
        /// previous triple's type whenever two or more types remain. Works on a copy of the counts.
        /// Example with A=6, B=3: AAA (A is barred), BBB (A is re-admitted), AAA.
        /// </summary>
        private Queue<Tiletype> GenerateSolveUsingConfigIcons()
        {
            Dictionary<Tiletype, int> iconCounts = new Dictionary<Tiletype, int>(LevelConfigData.TileIconCounts);
            Queue<Tiletype> solutionQueue = new Queue<Tiletype>();
            HashSet<Tiletype> availableTileTypeSet = new HashSet<Tiletype>(iconCounts.Keys);
            var previousKey = Tiletype.none;

            while (iconCounts.Count > 0)
            {
                int index = _psRandom.GetNextInt(0, availableTileTypeSet.Count);
                Tiletype key = availableTileTypeSet.ElementAt(index);
                solutionQueue.Enqueue(key);
                solutionQueue.Enqueue(key);
                solutionQueue.Enqueue(key);

                iconCounts[key] -= 3;
                if (iconCounts[key] <= 0)
                {
                    iconCounts.Remove(key);
                    availableTileTypeSet.Remove(key);
                }

                if (previousKey != Tiletype.none && iconCounts.ContainsKey(previousKey))
                {
                    availableTileTypeSet.Add(previousKey);
                }

                // A type left on its own stays available, so the loop can finish.
                if (iconCounts.Count > 1)
                {
                    availableTileTypeSet.Remove(key);
                }

                previousKey = key;
            }

            return solutionQueue;
        }
        

        /// <summary>
        /// Runs after assignment, so queue building and matching use the original types. Each
        /// tile's type is mapped once, so tiles that shared a type still share one. Skipped when
        /// the experiment variant is 0, outside normal gameplay, or when the group has no mapping.
        /// </summary>
        private void ApplyNewIconOverride(IReadOnlyDictionary<int, TileModel> tilesDictionary)
        {
            if (ExperimentWrapper.Instance.GetChosenVariant(NEW_SYMBOL_PER_CHAPTER_EXPERIMENT) == 0)
            {
                return;
            }

            var gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            if (gameModeManager.GetGameMode() != GameplayModes.NormalGamePlay)
            {
                return;
            }
            
            int group = _levelManager.GetCurrentGroup();
            if (!NewIconOverrideData.OverrideMapping.TryGetValue(group, out Dictionary<Tiletype, Tiletype> overrideData))
            {
                return;
            }

            foreach (int id in tilesDictionary.Keys)
            {
                TileModel tileModel = tilesDictionary[id];
                if (overrideData.ContainsKey(tileModel.Tiletype))
                {
                    tileModel.Tiletype = overrideData[tileModel.Tiletype];
                }
            }
        }
    }
}
