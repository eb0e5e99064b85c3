/*
 * Covers the meta game around levels. Each test starts the game through the GameplayScene harness
 * and reads results from DependencyProvider singletons or from private fields. The areas covered
 * are the first-level tutorial and its saved seen flag, the jump-to-level cheat, the streak and
 * zen points across a win and a loss, and the landing screen a returning player sees. The streak
 * test ends with PlayerLoop.Shutdown so the saved data can be read once the game has written it.
 */
using System.Linq;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using TripleRoyale.Tutorial;
using TripleRoyale.Tutorial.OverlayStylePopup;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WellaLor;
using Xunit;

namespace TripleRoyale.Tests
{
    public class TutorialTests : MetaGameTest
    {
        /// <summary>
        /// The tutorial's hand marker sits under the tile it points at; this returns that tile, or
        /// null while no tile is marked.
        /// </summary>
        private static Tile.Tile MarkedTile() =>
            Object.FindObjectsOfType<HandTutorialMarker>().Select(m => m.GetComponentInParent<Tile.Tile>()).FirstOrDefault(t => t != null);

        [Fact]
        public void ANewPlayersTutorialEndsWhenItsTilesArePlayedAndIsNotShownAgain()
        {
            GameplayScene.Start();
            var tutorial = DependencyProvider.GetInstanceAsSingle<TutorialManager>();
            Assert.True(GameplayScene.RunUntilRealTime(() => Object.FindObjectOfType<OverlapStyleTutorialPopup>() != null, 10f));
            Assert.True(tutorial.IsAnyTutorialActive());

            // At most three taps, stopping early once the tutorial ends, so a tutorial that never
            // ends fails the asserts below instead of looping.
            for (int step = 0; step < 3 && tutorial.IsAnyTutorialActive(); step++)
            {
                Assert.True(GameplayScene.RunUntilRealTime(() => MarkedTile() != null, 10f), "no tile is marked");
                GameplayScene.Tap(MarkedTile());
            }

            Assert.False(tutorial.IsAnyTutorialActive());
            Assert.Null(Object.FindObjectOfType<OverlapStyleTutorialPopup>());
            // The seen flag is persisted, which keeps the tutorial away after the restart.
            Assert.True(DependencyProvider.GetInstanceAsSingle<TutorialPersistenceManager>().CheckIfTutorialSeen(TutorialKey.Level1Variant0));

            // The player leaves before winning level 1; the next start sends them back to it, without the tutorial.
            GameplayScene.Restart();
            PlayerLoop.RunFor(3f);
            // Level 1 was not won, so the restart returns to it.
            Assert.Equal(1, DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>().GetCurrentLevel());
            Assert.False(DependencyProvider.GetInstanceAsSingle<TutorialManager>().IsAnyTutorialActive());
            Assert.Null(Object.FindObjectOfType<OverlapStyleTutorialPopup>());
        }
    }

    public class CheatTests : MetaGameTest
    {
        [Fact]
        public void TheJumpToLevelCheatWinsTheLevelsBeforeItAndOpensTheLevel()
        {
            GameplayScene.Start();
            GameplayScene.JumpToLevel(4);

            var levels = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
            Assert.Equal(4, levels.GetCurrentLevel());
            // Levels before 4 count as won, and level 4 itself does not.
            Assert.True(levels.IsLevelWon(1, 1));
            Assert.True(levels.IsLevelWon(2, 3));
            Assert.False(levels.IsLevelWon(2, 4));
        }
    }

    public class StreakTests : MetaGameTest
    {
        /// <summary>
        /// The count is private to the manager, so it is read by field name.
        /// </summary>
        private static int StreakCount() => (int)GameplayScene.Field(Get<Streak.StreakSystemManager>(), "_streakCount");

        /// <summary>Plays the next moves until the level has made this many matches.</summary>
        private static void PlayUntilMatches(int matches)
        {
            // NextMove gives the tile to tap. The loop stops once the level's match count reaches
            // the target, so each call plays on from where the last one stopped.
            while (GameplayScene.Registry.GetNumberOfMatchesDoneInLevel() < matches)
            {
                GameplayScene.Tap(GameplayScene.NextMove());
            }
        }

        [Fact]
        public void TheStreakGrowsWithMatchesEndsOnALossAndItsZenPointsAreBankedAndSavedOnAWin()
        {
            GameplayScene.Start();
            // The streak experiment's variant and the runtime value are set before reaching level
            // 2, so that level starts with them in place.
            GameplayScene.SetExperiment("streak_system", 2);
            SetRuntime(("st", "30"));
            GameplayScene.PlayUpToLevel(2);
            var zen = Get<Streak.ZenGarden.ZenGardenManager>();

            PlayUntilMatches(1);
            Assert.Equal(1, StreakCount());
            // Points follow the streak count: the first match scores 1 and the second 2, so the
            // total reads 1, then 1 + 2 = 3.
            Assert.Equal(1, zen.GetZenPointsScored());
            PlayUntilMatches(2);
            Assert.Equal(2, StreakCount());
            Assert.Equal(3, zen.GetZenPointsScored());

            // The win banks the scored points into the player's attributes and resets the streak.
            GameplayScene.PlayToEnd();
            PlayerLoop.RunFor(3f);
            int scored = zen.GetZenPointsScored();
            Assert.Equal(0, StreakCount());
            Assert.Equal(scored, Get<Managers.AttributesManager>().ZenPoints);

            // The next level: a match starts a streak, a full rack loses and ends it.
            GameplayScene.Next();
            PlayUntilMatches(1);
            Assert.Equal(1, StreakCount());
            TileRegistry registry = GameplayScene.Registry;
            // Filling the rack to seven tiles loses the level. Each tap takes a playable tile
            // whose type is on the rack fewer than two times, preferring the least present type,
            // so no three of a kind forms and nothing leaves the rack.
            while (registry.GetTilesOfTileRack().Count < 7)
            {
                var rack = registry.GetTilesOfTileRack().GroupBy(t => t.Tiletype).ToDictionary(g => g.Key, g => g.Count());
                GameplayScene.Tap(registry.GetPlayableTilesInPlayArea()
                    .Where(t => !rack.TryGetValue(t.GetTileType(), out int n) || n < 2)
                    .OrderBy(t => rack.TryGetValue(t.GetTileType(), out int n) ? n : 0).First());
            }
            PlayerLoop.RunFor(3f);
            Assert.False(GameplayScene.IsPlaying());
            // The loss ends the new streak.
            Assert.Equal(0, StreakCount());

            // Shutdown lets the game save; the saved blob must hold the points banked on the win.
            PlayerLoop.Shutdown();
            Assert.Equal(scored, (int)GameplayScene.SavedBlob("PLAY")["a"]["zp"]);
        }
    }

    public class LandingScreenTests : MetaGameTest
    {
        /// <summary>
        /// Finds the saga map node whose Index is the level and reads its private state.
        /// </summary>
        private static Sagamap.SagamapNodeState NodeState(int level) =>
            (Sagamap.SagamapNodeState)GameplayScene.Field(Object.FindObjectsOfType<Sagamap.SagamapNodeViewHandler>().Single(n => n.Index == level), "_nodeState");

        [Fact]
        public void AReturningPlayerLandsOnTheSagaMapWithNodesFromProgressionOrOnTheHomeScreen()
        {
            // A returning player is not sent into a level: the start opens the landing screen.
            GameplayScene.StartReturning();
            var saga = Object.FindObjectOfType<Sagamap.SagamapScreen>();
            Assert.Equal("game_launch", GameplayScene.Field(saga, "_viewSource"));
            Assert.Equal(Sagamap.States.SagamapInitialized, GameplayScene.State(saga, "_stateMachine"));
            Assert.True(((Sagamap.SagamapScrollView)GameplayScene.Field(saga, "sagamapScrollView")).Parameters.ScrollEnabled);
            // Level 1 shows completed, level 2 active, level 3 as a milestone and level 4 locked.
            Assert.Equal(Sagamap.SagamapNodeState.Completed, NodeState(1));
            Assert.Equal(Sagamap.SagamapNodeState.Active, NodeState(2));
            Assert.Equal(Sagamap.SagamapNodeState.MileStone, NodeState(3));
            Assert.Equal(Sagamap.SagamapNodeState.Locked, NodeState(4));

            // Its Play button opens the current level, ready to play.
            GameplayScene.Press(saga, "playButton");
            GameplayScene.WaitForPlay();
            Assert.Equal(2, Get<Managers.LevelManager>().GetCurrentLevel());

            // With variant 1 of the llpscreen experiment, the request opens the home screen; the
            // wait polls until its state machine reports the saga map initialised.
            GameplayScene.SetExperiment("llpscreen", 1);
            PSScreenManager.ShowLLPScreen("settings");
            Assert.True(GameplayScene.RunUntilRealTime(() => Object.FindObjectOfType<HomeScreen.HomeScreen>() is HomeScreen.HomeScreen home
                && HomeScreen.HomeScreenStates.SagaMapInitialized.Equals(GameplayScene.State(home, "_homeScreenStateMachine")), 10f));
            var progress = (DS.CommonUI.CurrentMaxSlider)GameplayScene.Field(Object.FindObjectOfType<HomeScreen.HomeScreen>(), "progressBar");
            // The progress bar stands at 1 of 3.
            Assert.Equal(1f, progress.CurrentProgress);
            Assert.Equal(3f, progress.MaxProgress);
        }
    }
}
