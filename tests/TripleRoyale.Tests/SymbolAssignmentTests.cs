using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Data.ConfigData.BaseClasses;
using Data.ConfigData.NormalChallengeConfigData;
using Data.ConfigData.UtilityClasses;
using Data.Persistence.Blob.BlobData.Player;
using Data.Persistence.PersistenceManagers;
using Managers;
using Newtonsoft.Json;
using ObsaRio.AssetManagement;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard.IconAssignment;
using TripleRoyale.GameBoard.IconAssignment.RackBasedAssignment;
using TripleRoyale.Tile;
using TripleRoyale.Tile.Overrides;
using TripleRoyale.Tile.Overrides.HardCodedSymbol;
using TripleRoyale.Tile.Overrides.HiddenSymmbol;
using UnityEngine;
using Utils;
using Xunit;
using static TripleRoyale.Tests.MetaGameTest;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// Symbol assignment on a level load: the level's config as the game reads it (level 1's design
    /// data through Level1ConfigDataManager, the shipped set decoded by the level data classes), the
    /// managers bound as GameManager binds them, and TileIconPopulator run with the level's own preset
    /// and one of its seeds on tile models such as BoardTilePopulator hands over. The board's own
    /// covering needs the gameplay screen and LevelManager's pick needs the whole start, so the tile
    /// models are a plain stack of the level's tile count and the preset is the level's first.
    /// </summary>
    public class SymbolAssignmentTests : EngineTest
    {
        private const int RAMP_PRESET = 0;
        private const int STEADY_PRESET = 1;

        public SymbolAssignmentTests()
        {
            new GameObject("GameManager").AddComponent<TimeManager>();
            var assetLoader = DependencyProvider.BindInstanceAsSingle<IAssetLoader>(new AddressableAssetLoader());
            var assetDownloader = DependencyProvider.BindInstanceAsSingle<IAssetDownloader>(new AddressableAssetDownloader());
            DependencyProvider.BindInstanceAsSingle<IAssetProvider>(new AssetProvider(assetLoader, assetDownloader));
            // A new player's game state, as the save read hands it to the game state manager.
            var gameStateManager = new GameStateManager(null);
            gameStateManager.SetContent(new GameStateData());
            DependencyProvider.BindInstanceAsSingle(gameStateManager);
            DependencyProvider.BindInstanceAsSingle(new LevelManager());
            DependencyProvider.BindInstanceAsSingle(new GameModeManager());
            BuildDifficultyConfigManager();
            // The manager binds itself in Start.
            PlayerLoop.Step();
        }

        private static SerializableTuple<int, int> Range(int first, int second) =>
            new SerializableTuple<int, int> { first = first, second = second };

        /// <summary>
        /// The objects the LevelDifficultyConfigManager prefab holds: the ramp preset runs easy,
        /// medium then hard across the board; the steady one is super easy throughout, where a symbol
        /// in the rack is always drawn again.
        /// </summary>
        private static void BuildDifficultyConfigManager()
        {
            var presets = ScriptableObject.CreateInstance<LevelDifficultyConfigPresetScriptableObject>();
            presets.presets = new List<LevelDifficultyConfigPreset>
            {
                new LevelDifficultyConfigPreset
                {
                    presetName = "ramp",
                    levelDifficultyConfigs = new List<LevelDifficultyConfig>
                    {
                        new LevelDifficultyConfig(DifficultyType.EasyRange, Range(0, 40)),
                        new LevelDifficultyConfig(DifficultyType.MediumRange, Range(40, 70)),
                        new LevelDifficultyConfig(DifficultyType.HardRange, Range(70, 100))
                    }
                },
                new LevelDifficultyConfigPreset
                {
                    presetName = "steady",
                    levelDifficultyConfigs = new List<LevelDifficultyConfig>
                    {
                        new LevelDifficultyConfig(DifficultyType.SuperEasyRange, Range(0, 100))
                    }
                }
            };
            var ranges = ScriptableObject.CreateInstance<LevelDifficultyRangeConfigScriptableObject>();
            ranges.rangeConfigs = Enumerable.Range(1, 6)
                .Select(d => new LevelDifficultyRangeConfig((DifficultyType)d, Range(1, 5),
                    d == 1 ? Range(100, 100) : Range(70 - 10 * d, 100 - 10 * d)))
                .ToList();

            var manager = new GameObject("LevelDifficultyConfigManager").AddComponent<LevelDifficultyConfigManager>();
            GameplayScene.SetField(manager, "presetScriptableObject", presets);
            GameplayScene.SetField(manager, "rangeConfigScriptableObject", ranges);
        }


        private static BaseLevelConfigData LevelOne()
        {
            var loaded = new TaskCompletionSource<BaseLevelConfigData>();
            new Level1ConfigDataManager().GetLevel1Config(config => loaded.SetResult(config));
            return Await(loaded.Task);
        }

        /// <summary>A level of the shipped set, decoded as LevelConfigDataManager decodes it.</summary>
        private static BaseLevelConfigData ShippedLevel(int level)
        {
            var asset = Await(DependencyProvider.GetInstanceAsSingle<IAssetProvider>().LoadAssetAsync<TextAsset>("ContentId0Set1ConfigData"));
            string json = EncryptionUtil.DecryptData(DataEncodingUtils.DecodeData(asset.bytes, out var pair), pair);
            return JsonConvert.DeserializeObject<SetWiseLevelData>(json).SetLevelsData[level - 1];
        }

        /// <summary>
        /// The level's tile count as tile models in two layers: each lower tile sits under two upper
        /// ones.
        /// </summary>
        private static Dictionary<int, TileModel> Board(BaseLevelConfigData config)
        {
            int count = config.TileIconCounts.Values.Sum();
            int upper = count / 2;
            var tiles = Enumerable.Range(1, count)
                .ToDictionary(id => id, _ => new TileModel(Vector3.zero, Quaternion.identity, new List<int>()));
            for (int id = upper + 1; id <= count; id++)
            {
                foreach (int parent in new[] { id - upper, (id - upper) % upper + 1 }.Distinct())
                {
                    Cover(tiles, parent, id);
                }
            }
            return tiles;
        }

        private static void Cover(Dictionary<int, TileModel> tiles, int parent, int child)
        {
            tiles[child].TileDynamicData.ImmediateParentDynamicList.Add(parent);
            tiles[parent].TileDynamicData.ImmediateChildrenDynamicList.Add(child);
        }

        /// <summary>Assigns the level's symbols with its first preset and one of that preset's seeds.</summary>
        private static void Assign(BaseLevelConfigData config, Dictionary<int, TileModel> tiles, TilePopulationLogic logic)
        {
            int preset = config.PresetToSeedsDict.Keys.First();
            new TileIconPopulator(config, config.GetSeedForLevel(preset), preset, logic).PopulateTileIcons(tiles);
        }

        private static void AssertCountsAsConfigured(BaseLevelConfigData config, Dictionary<int, TileModel> tiles)
        {
            var counts = tiles.Values.GroupBy(t => t.Tiletype).ToDictionary(g => g.Key, g => g.Count());
            Assert.Equal(config.TileIconCounts.OrderBy(p => p.Key), counts.OrderBy(p => p.Key));
            Assert.All(counts.Values, count => Assert.Equal(0, count % 3));
        }

        [Fact]
        public void TopDownGivesEachSymbolAMultipleOfThree()
        {
            var config = ShippedLevel(3);
            var tiles = Board(config);

            Assign(config, tiles, TilePopulationLogic.TopDown);

            AssertCountsAsConfigured(config, tiles);
        }

        [Fact]
        public void BottomUpGivesEachSymbolAMultipleOfThree()
        {
            var config = LevelOne();
            Assert.Equal(TilePopulationLogic.BottomUp, config.PopulationLogic);
            var tiles = Board(config);

            Assign(config, tiles, config.PopulationLogic);

            AssertCountsAsConfigured(config, tiles);
        }

        [Fact]
        public void RackBasedGivesEachSymbolAMultipleOfThree()
        {
            var config = ShippedLevel(5);
            var tiles = Board(config);

            Assign(config, tiles, TilePopulationLogic.RackBasedSymbolAllocation);

            AssertCountsAsConfigured(config, tiles);
        }

        /// <summary>
        /// A hard-coded tile keeps its symbol and counts towards that symbol's total; a hidden one
        /// still gets a symbol. On every path the totals stay as configured.
        /// </summary>
        [Fact]
        public void HardCodedSymbolsCountTowardsTheTotalsOnEveryPath()
        {
            var config = ShippedLevel(2);
            int last = config.TileIconCounts.Values.Sum();
            config.Overrides = new Dictionary<int, List<IOverrides>>
            {
                { 1, new List<IOverrides> { new HardCodedSymbolOverride(Tiletype.apple) } },
                { 2, new List<IOverrides> { new HiddenSymbolOverride() } },
                { last, new List<IOverrides> { new HardCodedSymbolOverride(Tiletype.apple) } }
            };

            foreach (TilePopulationLogic logic in Enum.GetValues(typeof(TilePopulationLogic)))
            {
                var tiles = Board(config);
                Assign(config, tiles, logic);

                Assert.Equal(Tiletype.apple, tiles[1].Tiletype);
                Assert.Equal(Tiletype.apple, tiles[last].Tiletype);
                AssertCountsAsConfigured(config, tiles);
            }
        }

        /// <summary>
        /// The rack-based path follows the level's chosen preset: with the steady preset every symbol
        /// drawn is drawn twice more before the next, so a stack of tiles fills in runs of three.
        /// </summary>
        [Fact]
        public void TheChosenPresetShapesTheRackBasedBoard()
        {
            var config = ShippedLevel(4);
            int count = config.TileIconCounts.Values.Sum();
            var tiles = Enumerable.Range(1, count)
                .ToDictionary(id => id, _ => new TileModel(Vector3.zero, Quaternion.identity, new List<int>()));
            for (int id = 2; id <= count; id++)
            {
                Cover(tiles, id - 1, id);
            }

            new TileIconPopulator(config, config.GetSeedForLevel(RAMP_PRESET), STEADY_PRESET, TilePopulationLogic.RackBasedSymbolAllocation)
                .PopulateTileIcons(tiles);

            for (int id = 1; id <= count; id += 3)
            {
                Assert.Equal(tiles[id].Tiletype, tiles[id + 1].Tiletype);
                Assert.Equal(tiles[id].Tiletype, tiles[id + 2].Tiletype);
            }
        }

        /// <summary>
        /// Counts that don't make one symbol per tile (a count off a multiple of three rounds up to a
        /// whole triple) leave the board without symbols rather than half filled.
        /// </summary>
        [Fact]
        public void CountsThatDoNotFillTheBoardAssignNothing()
        {
            var config = ShippedLevel(2);
            var tiles = Board(config);
            config.TileIconCounts = new Dictionary<Tiletype, int> { { Tiletype.apple, 7 }, { Tiletype.carrot, 6 }, { Tiletype.clover, 5 } };

            Assign(config, tiles, config.PopulationLogic);

            Assert.All(tiles.Values, tile => Assert.Equal(Tiletype.none, tile.Tiletype));
        }
    }
}
