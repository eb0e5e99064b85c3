/*
 * Reassigns tile types across the play area and animates the change. Shuffle builds a solution
 * queue from the current play-area and rack counts and resets the tiles' types, keeping golden
 * tiles when one is visible. It then hands both to the inherited AssignTileIcons, captures the new
 * sprites, and runs a swap animation that applies them halfway through. The level config and the
 * PSRandom seeded from the level's chosen seed arrive through the callback passed to
 * GetLevelConfig in the constructor, so Shuffle needs that callback to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common_infra.Unity.lib;
using Data.ConfigData.BaseClasses;
using DG.Tweening;
using Extensions;
using Managers;
using NotificationPackage;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using TripleRoyale.GameBoard;
using TripleRoyale.GameBoard.IconAssignment;
using TripleRoyale.Tile;
using UnityEngine;

namespace TripleRoyale.Powerup.Shuffle
{
    public class ShufflingLogic : TileAssignmentHelper, IDisposable
    {
        private const int INITIAL_WINDOW_SIZE = 1;
        private const int INITIAL_SAME_SYMBOL_AFFINITY = 50;
        private const int INITIAL_LOGIC_TILE_COUNT = 4;
        private const TilePopulationLogic SHUFFLE_POPULATION_LOGIC = TilePopulationLogic.TopDown;

        private readonly TileRegistry _tileRegistry;
        
        private BaseLevelConfigData _levelConfigData;

        private PSRandom _psRandom;

        private readonly List<Sprite> _tileSpriteList;

        private readonly LevelManager _levelManager;

        private readonly SignalBus.SignalBus _signalBus;
        private readonly IAudioPlayerFacade _audioPlayerFacade;
        private readonly GameplayStateCacheManager _gameplayStateCacheManager;
        
        public ShufflingLogic(TileRegistry tileRegistry)
        {
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _tileRegistry = tileRegistry;
            _tileSpriteList = new List<Sprite>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _levelManager.GetLevelConfig(_levelManager.GetCurrentLevel(), PostLevelLoadComplete);
            _audioPlayerFacade = DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();
            _gameplayStateCacheManager = DependencyProvider.GetInstanceAsSingle<GameplayStateCacheManager>();
        }

        private void PostLevelLoadComplete(BaseLevelConfigData levelConfigData)
        {
            // The config is stored both in this class's field and in the inherited LevelConfigData
            // property.
            _levelConfigData = LevelConfigData = levelConfigData;
            // The generator is passed to Initialise, so the base helper receives the same seeded
            // generator this class draws from.
            _psRandom = new PSRandom(_levelManager.GetSelectedLevelChosenSeed());
            Initialise(_psRandom);
        }

        /// <summary>
        /// A value of -1 in either parameter means the level config's MaxWindow or
        /// SameSymbolAffinity is used instead.
        /// </summary>
        public void Shuffle(int maxWindowOverride= -1, int sameSymbolAffinityOverride = -1)
        {
            // The queue must be built before the reset loop below, which would otherwise make
            // every counted type none.
            var solutionQueue = GenerateSolutionQueue();
            
            var allTiles = GenerateTileDictionary();
            // Calculating solutionQueue based on current tiles in play area
            
            //Clear Golden power when shuffle is activated
            var tileTypeToRemove = Tiletype.none;
            if (_gameplayStateCacheManager.IsGoldenTileVisibleForLevel)
            {
                tileTypeToRemove = _gameplayStateCacheManager.GoldenTileType;
                // Golden tiles are left out of the queue because they keep their type in the reset
                // loop below.
                solutionQueue =
                    new Queue<Tiletype>(solutionQueue.Where(x => x != tileTypeToRemove));
            }

            _audioPlayerFacade.PlayOneShot("shuffle_powerup", AudioMixerType.SFX);
            var tileAssignmentParams = new[]
            {
                new TileAssignmentParams(maxWindowOverride == -1 ? _levelConfigData.MaxWindow : maxWindowOverride, sameSymbolAffinityOverride == -1 ? _levelConfigData.SameSymbolAffinity : sameSymbolAffinityOverride, solutionQueue.Count),
            };

            // With no golden tile visible, tileTypeToRemove stays none and every tile is reset.
            // Assigning through allTiles[key] compiles only because TileModel is a reference type,
            // so these resets reach the tiles' own models.
            foreach (var key in allTiles.Keys)
                if (!_gameplayStateCacheManager.IsGoldenTileVisibleForLevel || allTiles[key].Tiletype != tileTypeToRemove)
                    allTiles[key].Tiletype = Tiletype.none;

            var shuffleLogic = _levelConfigData.PopulationLogic;
            // Any population logic other than the two rack-based ones falls back to TopDown.
            if (shuffleLogic != TilePopulationLogic.RackBasedSymbolAllocation &&
                shuffleLogic != TilePopulationLogic.RackBasedSymbolAllocationWithMatchPlusPlus)
            {
                shuffleLogic = TilePopulationLogic.TopDown;
            }

            var tilesOfTileRack = _tileRegistry.GetTilesOfTileRack();
            AssignTileIcons(allTiles, tilesOfTileRack, solutionQueue, _levelManager.GetDifficultyPreset(), tileAssignmentParams,
                shuffleLogic, false, true);
            
            // Sprites are captured here but applied only by UpdateIcons, which the animation calls
            // halfway, so tiles show their old icons while moving out.
            PrePopulateTileSprites();
            VisualShuffleAnimation(UpdateIcons);
        }
        
        private void UpdateIcons()
        {
            // Tile i gets sprite i, so the play-area list must keep the order and count it had in
            // PrePopulateTileSprites.
            var tiles = _tileRegistry.GetPlayAreaTiles();

            for (int i = 0; i < tiles.Count; i++)
            {
                tiles[i].UpdateTileIcon(_tileSpriteList[i]);
                tiles[i].UpdateTileBg();
            }
            
            // Cleared so the next shuffle's sprites start again at index 0.
            _tileSpriteList.Clear();
        }

        private void VisualShuffleAnimation(Action callBack=null)
        {
            // true marks the start of the animation; the matching false fires when the last tile's
            // sequence completes. With no tiles the loop never runs, so neither the callback nor
            // the closing signal fires.
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
            var tiles = _tileRegistry.GetPlayAreaTiles();
            // One random offset is used for all tiles. With a single tile it stays 1 and (0 + 1) %
            // 1 sends the tile to its own position.
            var offSetToUse = tiles.Count > 1 ? _psRandom.GetNextInt(1, tiles.Count) : 1;
            for (var i = 0; i < tiles.Count; i++)
            {
                // Each tile moves to the position of the tile offset steps ahead, then back to its
                // own. For example, 5 tiles with offset 2 send tile 0 to tile 2's spot and tile 4
                // to tile 1's.
                var swapTargetIndex = (i + offSetToUse) % tiles.Count;
                tiles[i].RemoveTileTint();
                var sequence = DOTween.Sequence();
                var swapModel = tiles[swapTargetIndex].TileModel;
                var finalModel = tiles[i].TileModel;
                var index = i;
                
                sequence.Append(tiles[i].transform.DOLocalMove(swapModel.position, 0.6f)
                    .OnComplete(() =>
                    {
                        tiles[index].HandleInteractability();
                        // All first legs take the same 0.6 s and start together, so the last
                        // tile's leg marks the midpoint, when the callback swaps the sprites.
                        if (index == tiles.Count - 1)
                        {
                            callBack?.Invoke();
                        }
                    })
                    .SetEase(Ease.InSine));

                sequence.Append(tiles[i].transform.DOLocalMove(finalModel.position, 0.6f)
                    .SetEase(Ease.OutSine));

                sequence.Play().OnComplete(() =>
                {
                    if (index == tiles.Count - 1) _signalBus.Fire(new SignalOnAnimationsStartComplete(false));
                });
            }
        }
        
        private void PrePopulateTileSprites()
        {
            var tileAssetProvider = DependencyProvider.GetInstanceAsSingle<GameBoardTileAssetProvider>();
            var playAreaTiles = _tileRegistry.GetPlayAreaTiles();
            
            foreach (var tile in playAreaTiles)
            {
                _tileSpriteList.Add(tileAssetProvider.GetSpriteForTile(tile.GetTileType()));
            }
        }
    
        private Queue<Tiletype> GenerateSolutionQueue()
        {
            var playAreaTileTypeFrequency = GetTileTypeFrequency(_tileRegistry.GetPlayAreaTileModel());
            var result = new Queue<Tiletype>();
            // Rack counts let the queue start with the tiles that would bring each rack type to
            // three.
            var tileRackTypeFrequency = GetTileTypeFrequency(_tileRegistry.GetTilesOfTileRack());
            if (tileRackTypeFrequency.Count > 0)
            {
                var total = tileRackTypeFrequency.Count * 3;
                var frequencyToTileTypeMap = new Dictionary<int, List<Tiletype>>();
                // Only counts 1 and 2 get a list, so every rack type must appear once or twice;
                // any other count has no key in this map.
                frequencyToTileTypeMap.Add(1, new List<Tiletype>());
                frequencyToTileTypeMap.Add(2, new List<Tiletype>());
                
                foreach (var pair in tileRackTypeFrequency)
                {
                    frequencyToTileTypeMap[pair.Value].Add(pair.Key);
                }

                var count = 3;
                // There are at most three picks. Types with two in the rack come first and get one
                // more tile, then types with one get two. For example, with rack A, A, B the queue
                // starts A, B, B, and the third pick finds both lists empty and adds nothing.
                while (count-- > 0)
                {
                    var tempCount = 0;
                    var tiletype = Tiletype.none;
                    var twoCountList = frequencyToTileTypeMap[2];
                    var oneCountList = frequencyToTileTypeMap[1];
                    if (twoCountList.Count > 0)
                    {
                        var randomIndex = _psRandom.GetNextInt(0, twoCountList.Count);
                        tiletype = twoCountList[randomIndex];
                        tempCount = 1;
                        frequencyToTileTypeMap[2].RemoveAt(randomIndex);
                    }
                    else if (oneCountList.Count > 0)
                    {
                        var randomIndex = _psRandom.GetNextInt(0, oneCountList.Count);
                        tiletype = oneCountList[randomIndex];
                        tempCount = 2;
                        frequencyToTileTypeMap[1].RemoveAt(randomIndex);
                    }
                    
                    while (tempCount-- > 0)
                    {
                        // These tiles are taken off the play-area counts so the second phase does
                        // not enqueue them again; a type missing from the play area has no key
                        // here.
                        playAreaTileTypeFrequency[tiletype]--;
                        result.Enqueue(tiletype);
                    }

                }
                Debug.Log("SHUFFLE: Initial solution queue based on tile rack " + result.ToCommaSeparatedString());
            }
            
            // These are the candidate types; a type whose count already reached zero above is
            // dropped on its first pick without being enqueued.
            var remainingTypes = new HashSet<Tiletype>(playAreaTileTypeFrequency.Keys);
            const int MAX_WINDOW = 3; 
            var lastSelected = Tiletype.none;

            while (playAreaTileTypeFrequency.Count > 0)
            {
                var index = _psRandom.GetNextInt(0, remainingTypes.Count);
                var typeToAdd = remainingTypes.ElementAt(index);
                var tempCount = MAX_WINDOW;
                // Adds up to MAX_WINDOW (3) of the chosen type in a row.
                while (tempCount-- > 0 && playAreaTileTypeFrequency[typeToAdd] > 0)
                {
                    result.Enqueue(typeToAdd);
                    playAreaTileTypeFrequency[typeToAdd]--;
                }

                if (playAreaTileTypeFrequency[typeToAdd] <= 0)
                {
                    playAreaTileTypeFrequency.Remove(typeToAdd);
                    remainingTypes.Remove(typeToAdd);
                }

                //If the last selected type exist in the remaining types select the types at random again
                if (lastSelected != Tiletype.none && playAreaTileTypeFrequency.ContainsKey(lastSelected))
                {
                    remainingTypes.Add(lastSelected);
                }

                // With two or more types left, the type just used stays out of the candidates
                // until the next pick re-adds it, so no type is picked twice running; the last
                // remaining type stays a candidate. For example, A:5 and B:2 give A A A, B B, A A.
                if (playAreaTileTypeFrequency.Count > 1)
                {
                    remainingTypes.Remove(typeToAdd);    
                }
                
                lastSelected = typeToAdd;
            }

            return result;
        }

        /// <summary>
        /// Counts tiles per type; an empty list gives an empty dictionary.
        /// </summary>
        private Dictionary<Tiletype, int> GetTileTypeFrequency(List<TileModel> tiles)
        {
            var result = new Dictionary<Tiletype, int>();
            foreach (var tileModel in tiles)
            {
                if (result.ContainsKey(tileModel.Tiletype))
                {
                    result[tileModel.Tiletype]++;
                }
                else
                {
                    result.Add(tileModel.Tiletype, 1);
                }
            }

            return result;
        }
        
        private Dictionary<int, TileModel> GenerateTileDictionary()
        {
            var result = new Dictionary<int, TileModel>();
            var playAreaTiles = _tileRegistry.GetPlayAreaTiles();

            foreach (var tile in playAreaTiles)
            {
                // Keyed by TileId, so Dictionary.Add throws if two play-area tiles share an id.
                result.Add(tile.TileId, tile.TileModel);
            }

            return result;
        }

        public void Dispose()
        {
        }
    }
}
