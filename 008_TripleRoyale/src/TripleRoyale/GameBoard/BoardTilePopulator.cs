/*
 * Builds a level's tile board from the level config, then runs its entry animation and later
 * tile-type changes. PopulateBoard does the build in a fixed order: it centres the board, spawns
 * pooled tiles from each layer's run-length tile string, and finds which later-layer tiles cover
 * each tile. It then sizes the board from the first tile, registers the tiles, derives immediate
 * parent/child links and assigns icons. _tilesInstantiated, keyed by tile ID from 1, is the state
 * every later method reads. SetLevelConfig must come before PopulateBoard, and overrides,
 * leaderboard and golden-tile updates, animation and Dispose all assume a built board.
 */
using common_infra.Unity;
using common_infra.Unity.lib;
using DG.Tweening;
using Core;
using Data.ConfigData.BaseClasses;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TripleRoyale.GameBoard.IconAssignment;
using TripleRoyale.Tile;
using TripleRoyale.Tile.Overrides;
using UnityEngine;

namespace TripleRoyale.GameBoard
{
    /// <summary>
    /// Instantiates the Tiles in game and assigns them positions based on config passed 
    /// </summary>
    public class BoardTilePopulator
    {
        /// <summary>
        /// Every spawned tile by its ID; IDs are handed out from 1 upward, layer by layer and then
        /// cell by cell within each layer.
        /// </summary>
        private readonly Dictionary<int, Tile.Tile> _tilesInstantiated;
        /// <summary>
        /// Tile cells grouped by layer width parity (width % 2), then by (row, column). Layers of
        /// the same parity share keys, so one list can hold tiles stacked at the same grid index.
        /// Being sorted, InitialiseTiles walks the parity groups in key order.
        /// </summary>
        private readonly SortedDictionary<LayerInfo.LayerType, LayerInfo> _tilePositionalDictionary;
        private readonly Transform _gameBoard;
        private readonly PoolManager _poolManager;
        private readonly TileRegistry _tileRegistry;
        private BaseLevelConfigData _levelConfigData;
        private TileIconPopulator _tileIconPopulator;
        private GameboardTransformTuner _gameboardTransformTuner;

        /// <summary>
        /// Totals gathered by ComputeImmediateChildrenAndParent for GetDifficultyIndex; they are
        /// only ever added to, so a second build adds onto the first.
        /// </summary>
        private int _totalTiles;
        private int _allTilesImmediateChildrenSum;
        private int _allTilesAllChildrenSum;

        private SignalBus.SignalBus _signalBus;
        
        public BoardTilePopulator(Transform gameBoard)
        {
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _poolManager = DependencyProvider.GetInstanceAsSingle<PoolManager>();
            _tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            _gameboardTransformTuner = DependencyProvider.GetInstanceAsSingle<GameboardTransformTuner>();
            _tilesInstantiated = new Dictionary<int, Tile.Tile>();
            _tilePositionalDictionary = new SortedDictionary<LayerInfo.LayerType, LayerInfo>();
            _gameBoard = gameBoard;
            _totalTiles = 0;
            _allTilesImmediateChildrenSum = 0;
            _allTilesAllChildrenSum = 0;
        }
        
        public void SetLevelConfig(BaseLevelConfigData levelConfigData)
        {
            _levelConfigData = levelConfigData;
        }
        
        public BaseLevelConfigData GetLevelConfig()
        {
            return _levelConfigData;
        }
        
        /// <summary>
        /// Order matters: ResizeBoard reads tile 1's bounds, so tiles must exist first.
        /// ComputeImmediateChildrenAndParent reads the all-children lists of the models created in
        /// InitialiseTiles.
        /// </summary>
        public void PopulateBoard(RectTransform boardUI)
        {
            _gameboardTransformTuner.AdjustGameBoardPositionToCenter(boardUI.position);
            InstantiateTiles();
            InitialiseTiles();
            ResizeBoard(boardUI);
            RegisterTiles();
            ComputeImmediateChildrenAndParent();
            // Icons are assigned on a snapshot map of ID to model, so the icon populator works on
            // models rather than Tile objects.
            var tileModels = _tilesInstantiated.ToDictionary(tile => tile.Key, tile => tile.Value.TileModel);
            _tileIconPopulator = new TileIconPopulator(_levelConfigData);
            _tileIconPopulator.PopulateTileIcons(tileModels, false);
        }

        /// <summary>
        /// Call after PopulateBoard: each tile sets up the overrides it was given in Initialise,
        /// the registry then collects them, and only after that are tiles put into their starting
        /// state.
        /// </summary>
        public void InitializeOverrides()
        {
            foreach (var tile in _tilesInstantiated.Values)
            {
                tile.InitializeOverrides();
            }
            _tileRegistry.AddTileOverridesToRegistry();
            SetTilesInitialState();
        }
        /// <summary>
        /// Counts tiles per current Tiletype; e.g. five tiles of type A and three of type B give
        /// {A: 5, B: 3}.
        /// </summary>
        public Dictionary<Tiletype, int> GetUpdatedTileIconConfig()
        {
            Dictionary<Tiletype, int> tileIconConfigForLeaderBoard = new Dictionary<Tiletype, int>();
            foreach (var tile in _tilesInstantiated.Values)
            {
                if (!tileIconConfigForLeaderBoard.ContainsKey(tile.TileModel.Tiletype))
                {
                    tileIconConfigForLeaderBoard.Add(tile.TileModel.Tiletype, 0);
                }
                tileIconConfigForLeaderBoard[tile.TileModel.Tiletype] = tileIconConfigForLeaderBoard[tile.TileModel.Tiletype]+1;
                
            }

            return tileIconConfigForLeaderBoard;
        }

        /// <summary>
        /// Picks the most common tile type, breaking ties at random, and turns every tile of that
        /// type into an event star. Example: counts {A: 6, B: 6, C: 3} group as {6: [A, B], 3:
        /// [C]}; maxquantity is 6, so A or B is drawn and all six of its tiles are converted.
        /// </summary>
        public void UpdateTilesForLeaderboard(bool shouldShowLeaderboardStars)
        {
            if (shouldShowLeaderboardStars)
            {
                var tileIconConfigForLeaderBoard = GetUpdatedTileIconConfig();
                int maxquantity = 0;
                Dictionary<int, List<Tiletype>> tileQuantityDict = new Dictionary<int, List<Tiletype>>();
                foreach (var tiletypemap in tileIconConfigForLeaderBoard)
                {
                    if(!tileQuantityDict.ContainsKey(tiletypemap.Value))
                        tileQuantityDict.Add(tiletypemap.Value,new List<Tiletype>());
                    tileQuantityDict[tiletypemap.Value].Add(tiletypemap.Key);
                    if (tiletypemap.Value > maxquantity)
                        maxquantity = tiletypemap.Value;
                }
                // The grouping must hold the key maxquantity; with no tiles the dictionary is
                // empty, maxquantity stays 0 and this lookup finds no entry.
                PSRandom fastPsRandom = new PSRandom();
                var random = fastPsRandom.GetNextInt(0, tileQuantityDict[maxquantity].Count);
                var maxTileType = tileQuantityDict[maxquantity][random];


                foreach (var tile in _tilesInstantiated.Values)
                {
                    if(tile.TileModel.Tiletype == maxTileType)
                    {
                        tile.TileModel.Tiletype = Tiletype.eventStar;
                        tile.UpdateTileBg();
                    }
                }
            }
        }

        /// <summary>
        /// Relies on _tileIconPopulator, which exists only once PopulateBoard has run.
        /// </summary>
        public List<Tile.Tile> UpdateTilesForGoldenTile()
        {
            return _tileIconPopulator.AssignTileIconsForGoldenTile(_tilesInstantiated);
        }

        private void SetTilesInitialState()
        {
            foreach (var tileInstantiated in _tilesInstantiated)
            {
                tileInstantiated.Value.SetTileStateAfterInitialize();
            }
        }

        /// <summary>
        /// Average all-children and immediate-children count per tile, each rounded to one decimal;
        /// e.g. 30 covered-tile links across 12 tiles give 2.5. Meaningful only after
        /// PopulateBoard; with no tiles counted the float division yields NaN.
        /// </summary>
        public double[] GetDifficultyIndex()
        {
            var allChildrenDifficultyIndex = Math.Round(_allTilesAllChildrenSum * 1f/_totalTiles, 1);
            var immediateChildrenDifficultyIndex = Math.Round(_allTilesImmediateChildrenSum * 1f/_totalTiles, 1);
            return new double[] { allChildrenDifficultyIndex, immediateChildrenDifficultyIndex };
        }

        private void RegisterTiles()
        {
            foreach (var (_, tile) in _tilesInstantiated)
            {
                _tileRegistry.AddTileToPlayArea(tile, "");
            }
        }

        /// <summary>
        /// Resize the bg and block tiles in scene based on the map size
        /// </summary>
        /// <param name="boardUI"></param>
        private void ResizeBoard(RectTransform boardUI)
        {
            // Tile ID 1 is the first tile spawned, so the board needs at least one tile; its
            // visual bounds are passed to the tuner with the UI rect and the config.
            var visuals = _tilesInstantiated[1].GetTileVisualBounds();

            _gameboardTransformTuner.ResizeBoard(
                visuals,
                boardUI,
                _levelConfigData
            );
        }
        
        /// <summary>
        /// Each layer's TileData is read as runs: digits build a count, then 'e' skips that many
        /// cells and 't' places that many tiles, walking cells row by row. Example for width 5,
        /// "3e2t": three cells are skipped, then cells 3 and 4 become tiles at columns 3 and 4 of
        /// row 0. Each digit multiplies the running count by ten, so "12t" places twelve tiles.
        /// </summary>
        private void InstantiateTiles()
        {
            int zIndex = 0;
            int tileId = 1;
            var offset = GetOffsetForLayer(_levelConfigData);
            foreach (var layerData in _levelConfigData.LayerData)
            {
                int width = layerData.Width;
                int height = layerData.Height;
                // Centres the layer on the origin and shifts it by half the config's grid span.
                // Width 4 gives columns at -1.5, -0.5, 0.5, 1.5 before the offset and width 5
                // gives -2 to 2, so even and odd widths sit half a tile apart.
                float tileStartLocalPositionX = -width / 2f + 0.5f + offset.First;
                float tileStartLocalPositionY = -height / 2f + 0.5f + offset.Second;
                string tilesData = layerData.TileData;

                int tileCount = 0;
                int tilesTraversed = 0;
                
                for (int i = 0; i < tilesData.Length; i++)
                {
                    if (tilesData[i] == 'e' || tilesData[i] == 't')
                    {
                        if (tilesData[i] == 't')
                        {
                            for (int j = tilesTraversed; j < tilesTraversed + tileCount; j++)
                            {
                                // j is the linear cell index; with width 5, j = 7 maps to row 1,
                                // column 2.
                                int currentYIndexInLayer = j / width;
                                int currentXIndexInLayer = j % width; 
                                Tile.Tile tile = _poolManager.GetTileFromPool();
                                var tileTransform = tile.transform;
                                tile.SetTileInteraction(false);
                                tile.SetParent(_gameBoard);
                                // Rows are packed at 0.93 of a tile height, and z adds a small
                                // per-row step to the layer index; e.g. layer 2, row 3 gives z =
                                // 2.03.
                                tileTransform.localPosition =
                                    new Vector3(tileStartLocalPositionX + currentXIndexInLayer, (tileStartLocalPositionY + currentYIndexInLayer) * 0.93f, zIndex + currentYIndexInLayer /100f);
                                tileTransform.localScale = Vector3.one;
                                _tilesInstantiated.Add(tileId, tile);
                                tile.TileId = tileId;

                                // All even-width layers share key 0 and all odd-width layers share
                                // key 1.
                                var layerTypeKey = (LayerInfo.LayerType)(width % 2);
                                if (!_tilePositionalDictionary.ContainsKey(layerTypeKey))
                                {
                                    var layerInfo = new LayerInfo();
                                    layerInfo.layerType = layerTypeKey;
                                    layerInfo.tilePositionalInfo =
                                        new Dictionary<Tuple<int, int>, List<TileInfo>>();
                                    _tilePositionalDictionary.Add(layerTypeKey, layerInfo);
                                }

                                var layerInfoX = _tilePositionalDictionary[layerTypeKey];
                                var tileInfo = new TileInfo(currentXIndexInLayer, currentYIndexInLayer, zIndex, tile);

                                // Key is (row, column), the order InitialiseTiles adds offsets
                                // back to.
                                var tileCoordinateTuple = Tuple.Create(currentYIndexInLayer, currentXIndexInLayer);
                                if (!layerInfoX.tilePositionalInfo.ContainsKey(tileCoordinateTuple))
                                {
                                    layerInfoX.tilePositionalInfo.Add(tileCoordinateTuple, new List<TileInfo>());
                                }
                                layerInfoX.tilePositionalInfo[tileCoordinateTuple].Add(tileInfo);
                                tileId++;
                            }
                        }

                        // Both markers close a run, so the position advances past skipped and
                        // placed cells alike.
                        tilesTraversed += tileCount;
                        tileCount = 0;
                    }
                    else
                    {
                        // Any character other than a digit, 'e' or 't' makes Int32.Parse throw;
                        // digits left after the last marker are ignored.
                        tileCount = tileCount * 10 + Int32.Parse(tilesData[i].ToString());
                    }
                }

                // Each config layer gets the next z index, which decides coverage in
                // InitialiseTiles.
                zIndex++;
            }
        }

        /// <summary>
        /// Half the grid bounds' width and height; e.g. StartX 0 and EndX 6 give an X offset of 3.
        /// </summary>
        private Pair<float> GetOffsetForLayer(BaseLevelConfigData levelConfigData)
        {
            var gridBounds = levelConfigData.GetGridBounds();
            return new Pair<float>( (gridBounds.EndX - gridBounds.StartX) / 2f,
                (gridBounds.EndY - gridBounds.StartY) / 2f );
        }
        
        /// <summary>
        /// For each tile, collects the IDs of overlapping tiles with a higher z index, builds its
        /// TileModel from its position, rotation and those IDs, and initialises it with any
        /// overrides the config lists for its ID.
        /// </summary>
        private void InitialiseTiles()
        {
            foreach (var layerType in _tilePositionalDictionary.Keys)
            {
                var layerInfo = _tilePositionalDictionary[layerType];
                var layerNumberValue = (int) layerType;
                // The opposite-parity group, searched over a 2x2 block of indices next to this
                // tile's index.
                var layerTypeBelow = (LayerInfo.LayerType) ((layerNumberValue+1) %2);

                foreach (var tilePositionTuple in layerInfo.tilePositionalInfo.Keys)
                {
                    var tileInfoList = layerInfo.tilePositionalInfo[tilePositionTuple];
                    foreach (var tileInfo in tileInfoList)
                    {

                        // For an even-width tile (type 0) the block covers row and column offsets
                        // -1 and 0; for an odd-width tile (type 1) it covers 0 and +1. Only tiles
                        // with a larger z index, meaning later layers, count as overlapping.
                        List<int> overlappedTileIds = new List<int>();
                        //Traverse the region
                        for (int i = -1 + layerNumberValue; i <= layerNumberValue; i++)
                        {
                            for (int j = -1 + layerNumberValue; j <= layerNumberValue; j++)
                            {
                                var checkTupleKey = Tuple.Create(tilePositionTuple.Item1+i, tilePositionTuple.Item2+j);
                                if (_tilePositionalDictionary.ContainsKey(layerTypeBelow) &&
                                    _tilePositionalDictionary[layerTypeBelow].tilePositionalInfo.ContainsKey(checkTupleKey))
                                {
                                    foreach (var tileInfoBelow in _tilePositionalDictionary[layerTypeBelow].tilePositionalInfo[checkTupleKey])
                                    {
                                        if (tileInfo.zIndex < tileInfoBelow.zIndex)
                                            overlappedTileIds.Add(tileInfoBelow.tile.TileId);
                                    }
                                }
                            }
                        }
                        
                        //Traverse the same point
                        foreach (var tileInfoAtSame in tileInfoList)
                        {
                            // Tiles at the same index in same-parity layers also overlap; the z
                            // check skips the tile itself and those below it.
                            if (tileInfo.zIndex < tileInfoAtSame.zIndex)
                                overlappedTileIds.Add(tileInfoAtSame.tile.TileId);
                        }
                        
                        
                        var tileTransform = tileInfo.tile.transform;
                        var tileModel = new TileModel(tileTransform.localPosition, tileTransform.rotation,
                            overlappedTileIds);
                        List<IOverrides> overrides = new List<IOverrides>();
                        // Overrides are copied into a new list, so the tile does not hold the
                        // config's own collection; tiles with no entry get an empty list.
                        if (_levelConfigData.Overrides != null && _levelConfigData.Overrides.ContainsKey(tileInfo.tile.TileId))
                        {
                            overrides = new List<IOverrides>(_levelConfigData.Overrides[tileInfo.tile.TileId]);
                        }
                        tileInfo.tile.Initialise(tileModel, tileInfo.tile.TileId, _gameBoard, overrides);
                    }
                }
            }
        }
        
        /// <summary>
        /// Updates the icons of the tiles in scene using the sprites from the tile asset provider
        /// </summary>
        public void UpdateTileIcons()
        {
            // A null provider or tile is reported to Crashlytics, and the loop still goes on to
            // the icon update.
            var tileSpriteAssetProvider = DependencyProvider.GetInstanceAsSingle<GameBoardTileAssetProvider>();
            if (tileSpriteAssetProvider == null)
            {
                FirebaseCrashlyticsManager.LogException(new Exception("Tile Sprite Provider is null"));
            }
            foreach (var tileid in _tilesInstantiated.Keys)
            {
                if (_tilesInstantiated[tileid] == null)
                {
                    FirebaseCrashlyticsManager.LogException(new Exception("Tile with " + tileid + " is null"));
                }
                _tilesInstantiated[tileid]
                    .UpdateTileIcon(tileSpriteAssetProvider.GetSpriteForTile(_tilesInstantiated[tileid].GetTileType()));
            }
        }

        /// <summary>
        /// Coroutine that marks tiles interactable, then flies the tiles in one after another in
        /// spawn order, each from an offset, rotated, double-size pose to rest, over about 1.5
        /// seconds in all. loadingScreenDisable runs when the second tile's sequence completes and
        /// callBack when the last one's does.
        /// </summary>
        public IEnumerator AnimateTileInGameBoard(Action loadingScreenDisable, Action callBack = null)
        {
            _signalBus.Fire(new SignalOnAnimationsStartComplete(true));
            MarkTilesInteractable();
            var sortedDictionary = SortTileSpawnOrder();

            int index = 0;

            float animOverallTime = 1.5f;
            // Stagger between tile starts; e.g. 60 tiles wait 0.025 s each.
            float waitTime = animOverallTime/sortedDictionary.Count();
            foreach (var tile in sortedDictionary)
            {
                float percentage = index * 1f / sortedDictionary.Count();
                // In the last tenth of tiles, the wait grows by 0.02 s per tile while it is under
                // 0.2 s, and tiles use longer 0.4 s moves. With 100 tiles, the wait goes from
                // 0.015 s to 0.035 s, 0.055 s and on from index 91.
                if (percentage > 0.9f &&  waitTime < 0.2f)
                {
                    waitTime += 0.02f;
                }

                var sequence = DOTween.Sequence();
                tile.Value.SetInitialTransform(new Vector3(6f,6f,0),new Vector3(0,0,-75f),new Vector3(2f, 2f, 2f));

                if (percentage <= 0.9f)
                {
                    sequence
                        .Append(tile.Value.TileViewTransform
                            .DOLocalMove(Vector3.zero, 0.2f)
                            .SetEase(Ease.OutExpo))
                        .Join(tile.Value.TileViewTransform
                            .DOLocalRotate(Vector3.zero, 0.16f)
                            .SetEase(Ease.OutExpo))
                        .Join(tile.Value.TileViewTransform
                            .DOScale(Vector3.one, 0.16f)
                            .SetEase(Ease.InCubic));
                }
                else
                {
                    sequence
                        .Append(tile.Value.TileViewTransform
                            .DOLocalMove(Vector3.zero, 0.4f)
                            .SetEase(Ease.OutExpo))
                        .Join(tile.Value.TileViewTransform
                            .DOLocalRotate(Vector3.zero, 0.36f)
                            .SetEase(Ease.OutExpo))
                        .Join(tile.Value.TileViewTransform
                            .DOScale(Vector3.one, 0.36f)
                            .SetEase(Ease.InCubic));
                }

                // Settle audio plays on the second and last tiles. Elsewhere it plays on every
                // second tile for boards under 75 tiles or in the last tenth, and on every third
                // tile otherwise.
                if (index == 1)
                {
                    sequence.OnComplete(loadingScreenDisable.Invoke);
                    sequence.OnStart(tile.Value.PlayTileSettleAudio);
                }
                 
                else if (index == sortedDictionary.Count()-1)
                {
                    sequence.OnComplete(() => callBack?.Invoke());
                    sequence.OnStart(tile.Value.PlayTileSettleAudio);
                }
                else if (sortedDictionary.Count() < 75 || percentage > 0.9f)
                {
                    if (index % 2 == 0)
                    {
                        sequence.OnStart(()=>
                        {
                            tile.Value.PlayTileSettleAudio();
                        });
                    }
                }
                else
                {
                    if (index % 3 == 0)
                    {
                        sequence.OnStart(()=>
                        {
                            tile.Value.PlayTileSettleAudio();
                        });
                    }
                }
                sequence.Play();
                index++;
                // Waiting between starts rather than for completion lets the sequences overlap.
                yield return new WaitForSeconds(waitTime);
            }
        }

        /// <summary>
        /// Reaches the same end pose as AnimateTileInGameBoard, with no tweens, signal or
        /// callbacks.
        /// </summary>
        public void SetupTileOnGameBoardWithoutAnimation()
        {
            MarkTilesInteractable();
            foreach (var (_,tile) in SortTileSpawnOrder())
            {
                tile.TileViewTransform.localPosition = Vector3.zero;
                tile.TileViewTransform.localRotation = Quaternion.identity;
                tile.TileViewTransform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// LINQ OrderBy is stable, so each later sort keeps the earlier order within ties. The
        /// result is world z descending, then y ascending, then x ascending.
        /// </summary>
        private IOrderedEnumerable<KeyValuePair<int, Tile.Tile>> SortTileSpawnOrder()
        {
            return _tilesInstantiated.OrderBy(tilesInstantiated => tilesInstantiated.Value.transform.position.x)
                .OrderBy(orderedSort => orderedSort.Value.transform.position.y)
                .OrderByDescending(orderedSort => orderedSort.Value.transform.position.z);
        }

        private void MarkTilesInteractable()
        {
            foreach (var tile in _tilesInstantiated)
            {
                tile.Value.HandleInteractability();
            }
        }

        /// <summary>
        /// Every model's all-children list must be complete before this runs, because
        /// ComputeImmediateChildren reads other tiles' lists while also writing parent links into
        /// them.
        /// </summary>
        void ComputeImmediateChildrenAndParent()
        {
            foreach (var tileKeyValue in _tilesInstantiated)
            {
                var tileModelAllChildrenStaticList = tileKeyValue.Value.TileModel.TileStaticData.AllChildrenStaticList;
                var immediateChildrenList = ComputeImmediateChildren(tileModelAllChildrenStaticList, tileKeyValue.Key);
                
                tileKeyValue.Value.TileModel.TileStaticData.ImmediateChildrenStaticList.AddRange(immediateChildrenList);
                tileKeyValue.Value.TileModel.TileDynamicData.ImmediateChildrenDynamicList.AddRange(immediateChildrenList);
                _totalTiles++;
                _allTilesImmediateChildrenSum += immediateChildrenList.Count;
                _allTilesAllChildrenSum += tileModelAllChildrenStaticList.Count;
            }
        }

        /// <summary>
        /// Removes from a tile's covered set every tile that one of its children also covers,
        /// leaving the directly covered ones. It then records this tile as their immediate parent
        /// in both static and dynamic data. Example: tile 1 covers {2, 3} and tile 2 covers {3}, so
        /// tile 1's immediate children are {2} and tile 2 gets parent 1.
        /// </summary>
        private List<int> ComputeImmediateChildren(List<int> tileModelAllChildrenStaticList, int tileID)
        {
            List<int> tileTuples = new List<int>(tileModelAllChildrenStaticList);
            foreach (var childTileId in tileModelAllChildrenStaticList)
            {
                var childTile = _tilesInstantiated[childTileId];
                tileTuples = tileTuples
                    .Except(childTile.TileModel.TileStaticData.AllChildrenStaticList).ToList();
            }

            foreach (var immediateChildId in tileTuples)
            {
                _tilesInstantiated[immediateChildId].TileModel.TileStaticData.ImmediateParentStaticList
                    .Add(tileID);
                _tilesInstantiated[immediateChildId].TileModel.TileDynamicData.ImmediateParentDynamicList
                    .Add(tileID);
            }

            return tileTuples;
        }
        
        /// <summary>
        /// Returns only live, non-null tiles to the pool; both dictionaries keep their entries.
        /// </summary>
        public void Dispose()
        {
            foreach(var tileKeyValue in _tilesInstantiated)
            {
                if (tileKeyValue.Value != null && tileKeyValue.Value.IsTileLive)
                {
                    _poolManager.ReturnTileToPool(tileKeyValue.Value);
                }
            }
        }
    }
}
