using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Data.ConfigData.BaseClasses;
using Managers;
using TripleRoyale.GameBoard.IconAssignment;
using TripleRoyale.GameBoard.IconAssignment.RackBasedAssignment;
using TripleRoyale.Tile;
using TripleRoyale.Tile.Overrides;
using TripleRoyale.Tile.Overrides.HardCodedSymbol;
using TripleRoyale.Tile.Overrides.HiddenSymmbol;
using UnityEngine;
using Xunit;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// Symbol assignment on a level load, in the game started as host/ starts it (its
    /// LevelDifficultyConfigManager instantiated from the shipped prefab, with the shipped presets):
    /// the level's config as LevelManager loads it, and TileIconPopulator run with a preset and seed
    /// on tile models such as BoardTilePopulator hands over. The board's own covering needs the
    /// level's layout on screen, so the tile models are a plain stack of the level's tile count.
    /// </summary>
    public class SymbolAssignmentTests : MetaGameTest
    {
        /// <summary>The shipped presets: "ramp" runs easy, medium then hard across the board; "steady" is super easy throughout.</summary>
        private const int RAMP_PRESET = 0;
        private const int STEADY_PRESET = 1;

        public SymbolAssignmentTests()
        {
            GameplayScene.Start();
        }

        /// <summary>A level's config as the game loads it for play (level 1's from its design data).</summary>
        private static BaseLevelConfigData Level(int level)
        {
            var loaded = new TaskCompletionSource<BaseLevelConfigData>();
            Get<LevelManager>().GetLevelConfig(level, config => loaded.SetResult(config));
            return Await(loaded.Task);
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
        public void BottomUpGivesEachSymbolAMultipleOfThree()
        {
            var config = Level(1);
            Assert.Equal(TilePopulationLogic.BottomUp, config.PopulationLogic);
            var tiles = Board(config);

            Assign(config, tiles, config.PopulationLogic);

            AssertCountsAsConfigured(config, tiles);
        }

        /// <summary>
        /// A hard-coded tile keeps its symbol and counts towards that symbol's total; a hidden one
        /// still gets a symbol. On every path the totals stay as configured.
        /// </summary>
        [Fact]
        public void HardCodedSymbolsCountTowardsTheTotalsOnEveryPath()
        {
            var config = Level(2);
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
            var config = Level(4);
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
            var config = Level(2);
            var tiles = Board(config);
            config.TileIconCounts = new Dictionary<Tiletype, int> { { Tiletype.apple, 7 }, { Tiletype.carrot, 6 }, { Tiletype.clover, 5 } };

            Assign(config, tiles, config.PopulationLogic);

            Assert.All(tiles.Values, tile => Assert.Equal(Tiletype.none, tile.Tiletype));
        }
    }
}
