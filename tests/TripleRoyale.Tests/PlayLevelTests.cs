/*
 * Drives whole levels through the gameplay scene helper as a player would: the scene is started,
 * tiles are tapped, power-up and outro buttons are pressed, and the player loop is advanced by
 * simulated seconds, then the tile registry, level manager and saved blobs are checked. Each test
 * starts from a new player with GameplayScene.Start, and most reach a later level through
 * PlayUpToLevel before acting. Taps move tiles at once, but wins, outros and power-up effects are
 * only checked after PlayerLoop.RunFor. Saved blobs are read back after PlayerLoop.Shutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Persistence.PersistenceManagers;
using Managers;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using TripleRoyale.GoldenTileEvent;
using TripleRoyale.Powerup;
using TripleRoyale.Tile;
using UnityEngine;
using Xunit;
using static Signals.GameBoardSignals;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// Jobs 2, 4 and 5: levels played through GameplayScreen and GameBoardStateMachine as the game
    /// starts them for a new player (level 1, then the shipped level set).
    /// </summary>
    public class PlayLevelTests : EngineTest
    {
        /// <summary>
        /// Expression-bodied, so every access asks the dependency provider afresh and sees
        /// whichever LevelManager singleton is registered at that moment.
        /// </summary>
        private static LevelManager Levels => DependencyProvider.GetInstanceAsSingle<LevelManager>();

        /// <summary>
        /// Counts play-area tiles per symbol; comparing two of these dictionaries with Assert.Equal
        /// checks that a shuffle kept every symbol's count while letting tiles change symbol.
        /// </summary>
        private static Dictionary<Tiletype, int> SymbolCounts() =>
            GameplayScene.Registry.GetPlayAreaTiles().GroupBy(t => t.GetTileType()).ToDictionary(g => g.Key, g => g.Count());

        [Fact]
        public void ALevelIsPlayedFromItsConfigToAWinAndTheNextLevel()
        {
            GameplayScene.Start();
            TileRegistry registry = GameplayScene.Registry;
            List<Tile.Tile> tiles = registry.GetPlayAreaTiles().ToList();
            // Every icon count in the level config becomes that many tiles, so a config of 6 of
            // one icon and 9 of another must give 15 play-area tiles.
            Assert.Equal(GameplayScene.LevelConfig.TileIconCounts.Values.Sum(), tiles.Count);
            // A tile is playable exactly when its list of immediate parents is empty, that is,
            // when nothing still lies on it.
            Assert.All(tiles, t => Assert.Equal(t.TileModel.TileDynamicData.ImmediateParentDynamicList.Count == 0, t.IsTilePlayable()));

            Tile.Tile covered = tiles.First(t => !t.IsTilePlayable());
            // A tap on a covered tile must be ignored: the tile stays in the play area and the
            // rack stays empty.
            GameplayScene.Tap(covered);
            Assert.Equal(TileCurrentArea.PlayArea, covered.TileCurrentArea);
            Assert.Empty(registry.GetTilesOfTileRack());

            // Takes the first symbol with at least three playable tiles, so the three taps below
            // can complete a set without needing any covered tile.
            List<Tile.Tile> three = registry.GetPlayableTileListFromTileTypeInPlayArea().Values.First(l => l.Count >= 3).Take(3).ToList();
            GameplayScene.Tap(three[0]);
            Assert.Equal(TileCurrentArea.TileRack, three[0].TileCurrentArea);
            Assert.Single(registry.GetTilesOfTileRack());
            GameplayScene.Tap(three[1]);
            GameplayScene.Tap(three[2]);
            // The third matching tile completes a set, which empties the rack and takes all three
            // off the board: a 15-tile board would drop to 12.
            Assert.Empty(registry.GetTilesOfTileRack());
            Assert.Equal(tiles.Count - 3, registry.GetPlayAreaTilesCount());

            // Counts SignalLevelWon raises, so the test can tell the win fired exactly once rather
            // than never or twice.
            int won = 0;
            Action<SignalLevelWon> onWon = _ => won++;
            GameplayScene.Signals.Register(onWon);
            GameplayScene.PlayToEnd();
            // Gives the win flow three simulated seconds to raise its signal and move progress on
            // before anything is checked.
            PlayerLoop.RunFor(3f);
            Assert.Equal(1, won);
            // Winning level 1 makes level 2 the latest level.
            Assert.Equal(2, Levels.GetLatestLevel());
            // A new player's first won level binds the golden-tile event, its tiers loaded.
            Assert.True(DependencyProvider.TryGetInstanceAsSingle(out GoldenTileEventManager goldenTiles));
            Assert.Equal(3, goldenTiles.GetTotalTiers());

            // Next loads level 2, whose board again holds exactly its own config's icon total.
            GameplayScene.Next();
            Assert.Equal(2, Levels.GetCurrentLevel());
            Assert.Equal(GameplayScene.LevelConfig.TileIconCounts.Values.Sum(), GameplayScene.Registry.GetPlayAreaTilesCount());
            PlayerLoop.Shutdown();
            // Progression is read from the saved PROG blob only after shutdown; level 1's ct entry
            // must be 1 and lsl must be 2.
            var progression = GameplayScene.SavedBlob("PROG");
            Assert.Equal(1, (int)progression["ld"]["l1"]["ct"]);
            Assert.Equal(2, (int)progression["lsl"]);
        }

        /// <summary>Taps tiles that make no set until the rack is full: the level is lost.</summary>
        private static void FillTheRack()
        {
            TileRegistry registry = GameplayScene.Registry;
            // Fills the rack to seven tiles; each pick avoids a third copy of any symbol already
            // in the rack, so no set forms and the rack never clears.
            while (registry.GetTilesOfTileRack().Count < 7)
            {
                var rack = registry.GetTilesOfTileRack().GroupBy(t => t.Tiletype).ToDictionary(g => g.Key, g => g.Count());
                // Symbols held twice are filtered out, and the rest are ordered by how many copies
                // the rack holds, so a new symbol (0) is taken before one held once (1); First
                // throws if every playable tile would complete a set.
                Tile.Tile tile = registry.GetPlayableTilesInPlayArea()
                    .Where(t => !rack.TryGetValue(t.GetTileType(), out int n) || n < 2)
                    .OrderBy(t => rack.TryGetValue(t.GetTileType(), out int n) ? n : 0).First();
                GameplayScene.Tap(tile);
            }
            // Gives the loss outro time to appear before the caller presses its buttons.
            PlayerLoop.RunFor(3f);
        }

        [Fact]
        public void ALostLevelsRetryButtonPlaysItAgainFromItsStart()
        {
            GameplayScene.Start();
            GameplayScene.PlayUpToLevel(3);
            // Board size before the loss, to compare with the board after the retry.
            int tiles = GameplayScene.Registry.GetPlayAreaTilesCount();
            FillTheRack();

            // The outro's secondary button is the retry path this test checks.
            GameplayScene.Press(GameplayScene.OutroButtons(GameplayScene.Outro()), "secondaryButton");
            GameplayScene.WaitForPlay();
            Assert.Equal(3, Levels.GetCurrentLevel());
            Assert.Empty(GameplayScene.Registry.GetTilesOfTileRack());
            // Retry rebuilds level 3 from its start: same level, an empty rack and the same tile
            // count as before the loss.
            Assert.Equal(tiles, GameplayScene.Registry.GetPlayAreaTilesCount());
        }

        [Fact]
        public void AFullRackLosesAndAReviveFreesTheRackForPlayToGoOn()
        {
            GameplayScene.Start();
            // Free revives past level 1 belong to the "frev" experiment's variant 1.
            GameplayScene.SetExperiment("frev", 1);
            GameplayScene.PlayUpToLevel(3);
            TileRegistry registry = GameplayScene.Registry;
            FillTheRack();
            // Once the rack is full, play stops and no tile on the board can be tapped.
            Assert.False(GameplayScene.IsPlaying());
            Assert.All(registry.GetPlayAreaTiles(), t => Assert.False(t.IsTilePlayable()));

            // The lost level's outro: its revive button.
            GameplayScene.Press(GameplayScene.OutroButtons(GameplayScene.Outro()), "primaryButton");
            // The revive waits on real time between its steps.
            Assert.True(GameplayScene.RunUntilRealTime(GameplayScene.IsPlaying, 10f), "play did not go on after the revive");

            // The revive takes three of the seven rack tiles out, leaving four, and the board
            // shows no blank symbol.
            Assert.Equal(4, registry.GetTilesOfTileRack().Count);
            Assert.DoesNotContain(registry.GetPlayAreaTiles(), t => t.GetTileType() == Tiletype.none);
            var inRack = registry.GetTilesOfTileRack().Select(t => t.Tiletype).ToList();
            // A symbol absent from the rack, so the tap adds a fifth tile instead of completing a
            // set.
            Tile.Tile next = registry.GetPlayableTilesInPlayArea().First(t => !inRack.Contains(t.GetTileType()));
            GameplayScene.Tap(next);
            Assert.Equal(TileCurrentArea.TileRack, next.TileCurrentArea);
            Assert.Equal(5, registry.GetTilesOfTileRack().Count);
        }

        [Fact]
        public void PowerUpsUndoShuffleAndClearAndTheirSpendIsSaved()
        {
            GameplayScene.Start();
            // Undo unlocks at level 2, shuffle at 3, the wand at 4: level 4 is the session's fourth.
            GameplayScene.PlayUpToLevel(4);
            // The power-up buttons are private fields of the screen's view manager, reached by
            // name through GameplayScene.Field.
            object views = GameplayScene.Field(GameplayScene.Screen, "powerupViewManager");
            var undo = (PowerUpViewBase)GameplayScene.Field(views, "undoButton");
            var shuffle = (PowerUpViewBase)GameplayScene.Field(views, "shuffleButton");
            var wand = (PowerUpViewBase)GameplayScene.Field(views, "wandButton");
            var inventory = DependencyProvider.GetInstanceAsSingle<InventoryDataManager>();
            // Stock before any use, so the saved blob can later show exactly one shuffle and one
            // wand spent.
            int shuffles = inventory.GetInventoryCountForPowerUp(PowerUpType.Shuffle);
            int wands = inventory.GetInventoryCountForPowerUp(PowerUpType.Wand);
            TileRegistry registry = GameplayScene.Registry;
            int onBoard = registry.GetPlayAreaTilesCount();

            Tile.Tile played = GameplayScene.NextMove();
            GameplayScene.Tap(played);
            // Undo sends the last tapped tile back to the board, so the rack is empty and the
            // board count is as before the move.
            GameplayScene.Press(undo, "powerUpButtonController");
            PlayerLoop.RunFor(2f);
            Assert.Equal(TileCurrentArea.PlayArea, played.TileCurrentArea);
            Assert.Empty(registry.GetTilesOfTileRack());
            Assert.Equal(onBoard, registry.GetPlayAreaTilesCount());

            Dictionary<Tiletype, int> symbols = SymbolCounts();
            // Symbol per tile before the shuffle; at least one tile must show a different symbol
            // afterwards.
            Dictionary<Tile.Tile, Tiletype> arrangement = registry.GetPlayAreaTiles().ToDictionary(t => t, t => t.GetTileType());
            GameplayScene.Press(shuffle, "powerUpButtonController");
            PlayerLoop.RunFor(3f);
            Assert.Equal(symbols, SymbolCounts());
            Assert.Contains(registry.GetPlayAreaTiles(), t => arrangement[t] != t.GetTileType());
            Assert.DoesNotContain(registry.GetPlayAreaTiles(), t => t.GetTileType() == Tiletype.none);
            Assert.True(GameplayScene.IsPlaying());

            GameplayScene.Press(wand, "powerUpButtonController");
            PlayerLoop.RunFor(3f);
            // The wand takes one set of three tiles off the board, and the symbol totals drop by
            // the same three.
            Assert.Equal(onBoard - 3, registry.GetPlayAreaTilesCount());
            Assert.Equal(symbols.Values.Sum() - 3, SymbolCounts().Values.Sum());

            // Out of undos: the tap goes to the out-of-power-ups flow and nothing is undone.
            while (inventory.TryDeductPowerUp(PowerUpType.Undo, "test"))
            {
            }
            // Taps on a power-up button are counted even with no stock, so the count rises by one
            // while the tapped tile stays in the rack.
            var gameState = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            int taps = gameState.GetNumberOfTapsOnPowerUps();
            played = GameplayScene.NextMove();
            GameplayScene.Tap(played);
            GameplayScene.Press(undo, "powerUpButtonController");
            PlayerLoop.RunFor(2f);
            Assert.Equal(taps + 1, gameState.GetNumberOfTapsOnPowerUps());
            Assert.Equal(TileCurrentArea.TileRack, played.TileCurrentArea);

            PlayerLoop.Shutdown();
            // Spent shuffle and wand stock is saved under the PLAY blob's i and pi entries, each
            // one lower than at the start.
            var saved = GameplayScene.SavedBlob("PLAY")["i"]["pi"];
            Assert.Equal(shuffles - 1, (int)saved["Shuffle"]);
            Assert.Equal(wands - 1, (int)saved["Wand"]);
        }

        [Fact]
        public void AHintMarksAPlayableTileAfterTheIdleTime()
        {
            // A new player's hint_system variant is 1, the game's hard-coded allocation.
            GameplayScene.Start();
            GameplayScene.PlayUpToLevel(2);
            // No hint marker exists right after the level starts.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Tutorial.HandTutorialMarker>());

            // Ten idle seconds with no taps give the hint time to appear.
            PlayerLoop.RunFor(10f);

            Tutorial.HandTutorialMarker marker = UnityEngine.Object.FindObjectsOfType<Tutorial.HandTutorialMarker>().Single();
            // The marker sits under the hinted tile, so its parent's Tile component is the tile
            // the hint points at.
            Tile.Tile hinted = marker.transform.parent.GetComponent<Tile.Tile>();
            Assert.True(hinted.IsTilePlayable());
        }
    }
}
