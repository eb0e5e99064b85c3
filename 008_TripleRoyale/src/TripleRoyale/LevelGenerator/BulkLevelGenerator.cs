/*
 * Procedurally builds a mirrored, layered tile layout. Each run places a few seed tiles on odd
 * grid cells of the left half at layer 0. It then grows the layout by drawing diagonal-neighbour
 * positions one layer higher from a weighted loot table that favours spots near the centre line
 * and the seeds. Growth stops once the half-layout is large enough and its mirrored tile count is
 * a multiple of three. Every off-axis tile is then mirrored across x = 0, and each tile's
 * overlapped tiles are recorded. Tiles are grouped by integer z in _zOrderList, which
 * GenerateRandomLayout returns; GenerateChapter repeats generation and writes a chapter JSON file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using common_infra.Unity.lib;
using Data.ConfigData.BaseClasses;
using Data.ConfigData.NormalChallengeConfigData;
using Newtonsoft.Json;
using TripleRoyale.GameBoard;
using TripleRoyale.OverLap;
using TripleRoyale.Tile;
using UnityEngine;


namespace TripleRoyale.LevelGenerator
{
    public class BulkLevelGenerator
    {
        private const int X_SPACE = 900;
        private const int Y_SPACE = 1350;
        
        private const int TILE_SIZE = 150;
        
        /// <summary>
        /// Grid coordinates are scaled by NORMALIZER / max coordinate, so one grid step is 2/6 ≈
        /// 0.333 in x and 3/9 ≈ 0.333 in y.
        /// </summary>
        private const float X_SPACE_NORMALIZER = 2;
        private const float Y_SPACE_NORMALIZER = 3;
        
        private const float TILE_SIDE = 0.66f;
        private const int NUM_SEEDS = 5;
        private const int TOTAL_TILE_COUNT = 102;
        private int _xCoordMin;
        private int _xCoordMax;
        private int _yCoordMin;
        private int _yCoordMax;

        private List<GeneratorTile> _parentTiles;
        private GenericLootTable<Vector3> _weightedLootTable;
        private SortedDictionary<int, List<GeneratorTile>> _zOrderList;
        private Dictionary<int, List<GeneratorTile>> _allChildrenList;

        private static readonly string LevelDesignDataDirectory =
            Application.dataPath + "/LocalConfigurations/TileLevelDesignData";

        /// <summary>
        /// The number of seed tiles for a run is drawn at random from this list.
        /// </summary>
        private readonly List<int> _openTileCount = new List<int> {4, 6, 8, 10};
        
        private Dictionary<Tiletype, int> _tileIconWeight;

        private PSRandom _psRandom;
        private List<GeneratorTile> _allTiles = new List<GeneratorTile>();
        /// <summary>
        /// Tile ids restart at 1 on each run and rise by one per added tile, including mirrored
        /// ones.
        /// </summary>
        private int _childId = 1;
        private int _maxZIndex;
        /// <summary>
        /// Tiles on x ≈ 0 are not mirrored, so the stopping rule counts them once while every other
        /// tile counts twice.
        /// </summary>
        private int _countOfTilesOnSymmetryLine;

        private List<LevelConfigData> _levelsData;
        private OverlapHandlerUsingMaths _overlapHandlerUsingMaths;
        
        public void GenerateChapter(int chapterNum, int numberOfLevels)
        {
            _levelsData = new List<LevelConfigData>();
            _overlapHandlerUsingMaths = new OverlapHandlerUsingMaths();

            for (var i = 0; i < numberOfLevels; i++)
            {
                GenerateLevels(102);
            }
            
            SaveLevel(chapterNum);
        }
        
        public SortedDictionary<int, List<GeneratorTile>> GenerateRandomLayout(int totalTilesRequired)
        {
            _overlapHandlerUsingMaths = new OverlapHandlerUsingMaths();
            return GenerateLevels(totalTilesRequired);
        }
        
        /// <summary>
        /// Every per-run collection and counter is reset, so repeated calls do not accumulate. The
        /// RNG is reseeded from the current timestamp.
        /// </summary>
        private SortedDictionary<int, List<GeneratorTile>> GenerateLevels(int totalTilesRequired)
        {
            //Initialise the values
            _parentTiles = new List<GeneratorTile>();
            _allTiles = new List<GeneratorTile>();
            _zOrderList = new SortedDictionary<int, List<GeneratorTile>>();
            _allChildrenList = new Dictionary<int, List<GeneratorTile>>();
            _maxZIndex = 0;
            _childId = 1;
            _countOfTilesOnSymmetryLine = 0;
            
            _psRandom = new PSRandom((int) PSUtil.GetCurrentTimestamp());
            _weightedLootTable = new GenericLootTable<Vector3>(_psRandom);

            _tileIconWeight = new Dictionary<Tiletype, int>();

            // The enum values are listed in order; the first entry is dropped, along with every
            // name starting with "event".
            var tileIconList = ((Tiletype[]) Enum.GetValues(typeof(Tiletype))).Cast<Tiletype>().ToList();
            tileIconList.RemoveAt(0); //remove none
            tileIconList.RemoveAll(x => x.ToString().StartsWith("event"));
            //Distribute with 100 percent weight
            var weightsum = 100;
            // Each type gets 100 / n weight and the last type absorbs the remainder. With 7 types,
            // each gets 14 (98 in total) and the last gets 14 + 2 = 16.
            var defaultWeight = weightsum / tileIconList.Count;
            var lastTiletype = tileIconList[0];
            foreach (var tiletype in tileIconList)
            {
                _tileIconWeight.Add(tiletype, defaultWeight);
                weightsum -= defaultWeight;
                lastTiletype = tiletype;
            }

            _tileIconWeight[lastTiletype] += weightsum;
            
            var randomIndex = _psRandom.GetNextInt(0, _openTileCount.Count);
            var totalOpenTiles = _openTileCount[randomIndex];
            
            _xCoordMin = -6;
            _xCoordMax = 6;
            _yCoordMin = -9;
            _yCoordMax = 9;

            var xcoord = _psRandom.GetNextInt(0, _xCoordMax);
            var ycoord = _psRandom.GetNextInt(_yCoordMin, _yCoordMax);
            
            ////Generate the seeds randomly
            for (var i = 0; i < totalOpenTiles; i++)
            {
                xcoord = _psRandom.GetNextInt(0, _xCoordMax);
                ycoord = _psRandom.GetNextInt(_yCoordMin, _yCoordMax);

                // Only cells odd on both axes are accepted as seeds. A rejected draw decrements i,
                // so the loop retries until totalOpenTiles seeds are placed.
                if (xcoord % 2 == 0 || ycoord % 2 == 0)
                {
                    i--;
                    continue;
                }

                // x is negated so seeds fall on the left half. For example, xcoord 3 gives x = -3
                // * 2 / 6 = -1, and ycoord -5 gives y = -5 * 3 / 9 ≈ -1.667.
                var parentTile = new GeneratorTile()
                {
                    Pos = new Vector3(-xcoord * X_SPACE_NORMALIZER / _xCoordMax, ycoord * Y_SPACE_NORMALIZER / _yCoordMax, 0)
                };

                // A seed overlapping an already placed seed is discarded and redrawn.
                if (_parentTiles.Any(t => _overlapHandlerUsingMaths.CheckIfTwoTilesOverlap(parentTile, t)))
                {
                    i--;
                    continue;
                }

                _parentTiles.Add(parentTile);
                AddTileToList(parentTile);
            }

            ////Populate the weight table of available candidates with their
            ////weights based on distance from seeds
            foreach (var parentTile in _parentTiles)
            {
                PopulateLootTable(parentTile);
            }
            
            MakeChildren(totalTilesRequired);
            
            return _zOrderList;
        }

        /// <summary>
        /// i and j in {0,1} give offsets of -1 and +1 grid steps, so the four diagonal neighbours
        /// are considered at z + 1. Only neighbours with -2 &lt; x ≤ 0 and -3 &lt; y &lt; 3 are
        /// kept, which confines candidates to the left half and the centre line.
        /// </summary>
        private void PopulateLootTable(GeneratorTile tile)
        {
            //For every seed, calculate the weight of it's neighbors
            //and populate the loot table with their tile rects, weighted
            //by their distance from parents
            var pos = tile.Pos;
            for (var i = 0; i < 2; i++)
            {
                for (var j = 0; j < 2; j++)
                {
                    var thisPos = new Vector3(pos.x + (((i * 2) - 1) * X_SPACE_NORMALIZER / _xCoordMax), pos.y + (((j * 2) - 1) * Y_SPACE_NORMALIZER / _yCoordMax), pos.z + 1);


                    if (-2 < thisPos.x && thisPos.x <= 0 && -3 < thisPos.y && thisPos.y < 3)
                    {
                        // The weight is 10000 / (|x| + the sum of planar distances to every seed).
                        // A candidate at x = -1/3 whose seed distances sum to 3.0 gets 10000 /
                        // 3.333 = 3000. Seeds never sit on x = 0, so the divisor is always
                        // positive.
                        float sumDistance = Math.Abs(thisPos.x);
                        foreach (var p in _parentTiles)
                        {
                            sumDistance += CalculateEuclideanDistance(p.Pos, thisPos);
                        }

                        // The same position can be entered several times from different tiles.
                        // MakeChildren discards repeats when they are drawn.
                        _weightedLootTable.AddEntry(thisPos, (int) (10000 / sumDistance));
                    }
                }
            }
        }

        private void AddTileToList(GeneratorTile tile)
        {
            _allTiles.Add(tile);
            var z = (int) tile.Pos.z;
            
            // On-axis tiles are counted within a 0.01 tolerance, matching the test
            // MakeSymmetricPrefab uses to decide what to mirror.
            if(PSUtil.CompareFloats(tile.Pos.x, 0,0.01f))
                _countOfTilesOnSymmetryLine++;
            
            // A new layer bucket is created on first use, and _maxZIndex tracks the highest layer
            // seen.
            if (!_zOrderList.ContainsKey(z))
            {
                _zOrderList.Add(z, new List<GeneratorTile>());
                if (_maxZIndex < z) _maxZIndex = z;
            }

            //Increment _childId state and set it's Id
            tile.TileId = _childId++;
            _zOrderList[z].Add(tile);
        }

        private float CalculateEuclideanDistance(Vector3 vec1, Vector3 vec2)
        {
            // z is ignored, so tiles on different layers are compared only by their position in
            // the plane.
            return Vector2.Distance(new Vector2(vec1.x, vec1.y), new Vector2(vec2.x, vec2.y));
        }

        private void MakeChildren(int totalTilesRequired)
        {
            // The loop runs until there are more than half the required tiles and the
            // post-mirroring total is divisible by three. With 102 required: 52 tiles with 4 on
            // the axis gives 4 + 48 * 2 = 100 and continues; 53 tiles gives 4 + 49 * 2 = 102 and
            // stops.
            while (!(_allTiles.Count > totalTilesRequired / 2 && (_countOfTilesOnSymmetryLine +
                                   (_allTiles.Count - _countOfTilesOnSymmetryLine) * 2) % 3 == 0))
            {
                // Each draw removes the entry from the table. A position already holding a tile is
                // skipped, and each new tile adds its own higher-layer neighbours as candidates.
                var tilePos = _weightedLootTable.ChooseWeightedRandomItemAndRemove();

                var isRepetitiveTile = CheckRepetitiveTiles(tilePos);

                if (isRepetitiveTile == true)
                    continue;

                var prefabToBeAdded = CreateGeneratorTile(tilePos);
                AddTileToList(prefabToBeAdded);

                PopulateLootTable(prefabToBeAdded);
            }

            // ToList takes a snapshot because MakeSymmetricPrefab appends to _allTiles. Mirrored
            // tiles keep the original's y and z and receive new ids.
            foreach (var prefab in _allTiles.ToList())
            {
                MakeSymmetricPrefab(prefab);
            }

            MakeChildrenList();
            
            Debug.Log("total tiles " + _allTiles.Count + " " + _countOfTilesOnSymmetryLine);
            return;
        }

        /// <summary>
        /// Maps each tile id to the tiles that OverlapHandlerUsingMaths reports as its sub nodes
        /// within the full layout.
        /// </summary>
        private void MakeChildrenList()
        {
            foreach (var tile in _allTiles)
            {
                var childList = _overlapHandlerUsingMaths.FindAllSubNodes(tile, _allTiles);

                if (_allChildrenList.ContainsKey(tile.TileId) == false)
                    _allChildrenList.Add(tile.TileId, new List<GeneratorTile>());

                foreach (var child in childList)
                {
                    _allChildrenList[tile.TileId].Add(child);
                }
            }
        }
        
        /// <summary>
        /// Walks the layers from the second highest down. Each tile is lifted one layer at a time
        /// while none of its overlapped tiles sits at that layer, stopping at the first occupied
        /// one.
        /// </summary>
        private void OrientChildren()
        {
            for (var z = _maxZIndex - 1; z >= 0; z--)
            {
                var tileList = _zOrderList[z];
                
                foreach (var tile in tileList)
                {
                    var overlappingTiles = _overlapHandlerUsingMaths.FindAllSubNodes(tile, _allTiles);

                    for (var i = z + 1; i <= _maxZIndex; i++)
                    {
                        if (overlappingTiles.Any(overlappingTile =>  PSUtil.CompareFloats(overlappingTile.Pos.z, i, 0.01f)))
                            break;
                        var pos = tile.Pos;
                        tile.Pos = new Vector3(pos.x, pos.y, i);
                    }
                }
            }
        }

        private void ZOrderChecker()
        {
            var dict = new Dictionary<int, int>();
            
            foreach (var prefab in _allTiles)
            {
                var z = (int) prefab.Pos.z;
                if (!dict.ContainsKey(z))
                    dict.Add(z, 0);

                dict[z]++;
            }
        }
        
        /// <summary>
        /// Two positions match when they are within 0.01 in 3D, so the same planar spot on a
        /// different layer is not a repeat.
        /// </summary>
        private bool CheckRepetitiveTiles(Vector3 tilePos)
        {
            foreach (var tile in _allTiles)
            {
                if (Vector3.Distance(tile.Pos, tilePos) < 0.01f)
                    return true;
            }

            return false;
        }
        
        private GeneratorTile CreateGeneratorTile(Vector3 vec)
        {
            return new GeneratorTile()
            {
                Pos = vec
            };
        }
        
        /// <summary>
        /// Mirrors across x = 0 with the same y and z. Tiles on the axis are left as single tiles.
        /// </summary>
        private void MakeSymmetricPrefab(GeneratorTile tile)
        {
            if (!PSUtil.CompareFloats(tile.Pos.x, 0, 0.01f))
            {
                var prefab = CreateGeneratorTile(new Vector3(tile.Pos.x * -1, tile.Pos.y, tile.Pos.z));
                AddTileToList(prefab);
            }
        }

        /// <summary>
        /// Wraps _levelsData in SetWiseLevelData and writes it as "Chapter{n}ConfigData.json" in
        /// the design data folder, replacing any existing file. If the folder is missing, it only
        /// logs an error.
        /// </summary>
        private void SaveLevel(int chapterNum)
        {
            var levelDataSetWise = new SetWiseLevelData()
            {
                SetLevelsData = _levelsData
            };
            
            var json = JsonConvert.SerializeObject(levelDataSetWise);
            var levelName = "Chapter" + chapterNum + "ConfigData";
            Debug.Log("string json " + json);
            if (!Directory.Exists(LevelDesignDataDirectory))
            {
                Debug.LogError($"Expected directory {LevelDesignDataDirectory} doesn't exists!");
                return;
            }

            var filePath = LevelDesignDataDirectory + "/" + levelName + ".json";
            if (File.Exists(filePath)) File.Delete(filePath);
            var text = File.CreateText(filePath);
            text.Write(json);
            text.Close();
        }
    }
}
