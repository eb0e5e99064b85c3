using System.Linq;
using AdvancedInputFieldPlugin;
using Data.Persistence.Blob.BlobData.Player;
using Data.Persistence.PersistenceManagers;
using TripleRoyale.Leaderboard;
using TripleRoyale.Popup.LeaderBoard;
using TripleRoyale.Powerup;
using TripleRoyale.Tile;
using UnityEngine;
using Xunit;

namespace TripleRoyale.Tests
{
    public class LeaderboardTests : MetaGameTest
    {
        /// <summary>The shipped leaderboard config.json: one event, its preparation day, a week running, expiry 7 days after.</summary>
        private const string EventId = "lb_week_51";
        private const long Preparation = 1797120000, Start = 1797206400, End = 1797811200;

        private static LeaderboardProgressionBlobManager Progression => Get<LeaderboardProgressionBlobManager>();

        private static LeaderboardState? State => Progression.IsLeaderBoardPresent(EventId) ? Progression.GetLeaderboardState(EventId) : (LeaderboardState?)null;

        [Fact]
        public void AnEventCountsPreparationPlaysOpensWithItsIntroScoresStarsGrantsTheRankRewardAndExpires()
        {
            // A player past level 30, in the leaderboard experiment, comes back on the event's preparation day.
            GameplayScene.Start();
            GameplayScene.SetExperiment("lb", 1);
            TimeManager.Instance.UpdateTime(Preparation + 3600, true);
            GameplayScene.JumpToLevel(31);
            GameplayScene.Restart(() => Object.FindObjectOfType<Sagamap.SagamapScreen>() is Sagamap.SagamapScreen saga
                && Sagamap.States.SagamapInitialized.Equals(GameplayScene.State(saga, "_stateMachine")));
            Assert.Equal(LeaderboardState.Preparation, State);
            ServerAnswers("fetchPlayers", "ann_0_Ann,bob_0_Bob,cid_0_Cid");

            // A level started in preparation counts for the bucket; one day of play keeps bucket C.
            GameplayScene.Press(Object.FindObjectOfType<Sagamap.SagamapScreen>(), "playButton");
            GameplayScene.WaitForPlay();
            Assert.Equal(1, Progression.GetLeaderboardPuzzleView(EventId));
            Assert.Equal(LeaderboardBuckets.C, Progression.GetLeaderboardBuckedId(EventId));

            PassTime(Start);
            Assert.Equal(LeaderboardState.Unlocked, State);

            // Online, the next level opens with the event's intro, which leads on to the name entry.
            GoOnline();
            GameplayScene.PlayToEnd();
            GameplayScene.Press(GameplayScene.OutroButtons(GameplayScene.Outro()), "primaryButton");
            GameplayScene.Press(WaitFor<LeaderboardIntroPopup>(), "button");
            var names = WaitFor<LeaderboardNameEntryPopup>();
            ((AdvancedInputField)GameplayScene.Field(names, "inputField")).Text = "Ava2026";
            GameplayScene.Press(names, "doneButton");
            Assert.Equal(LeaderboardState.Active, State);
            GameplayScene.Press(WaitFor<LeaderboardPopup>(), "button");
            GameplayScene.WaitForPlay();

            // Each star matched scores: the board's stars are the level's score once it is won.
            int stars = GameplayScene.Registry.GetPlayAreaTiles().Count(t => t.GetTileType() == Tiletype.eventStar);
            Assert.True(stars > 0, "the level shows no stars");
            ServerAnswers("fetchScores", "ann_1000,bob_0,cid_0");
            GameplayScene.PlayToEnd();
            GameplayScene.Outro();
            Assert.Equal(stars, Progression.GetLeaderScoreForLeaderboardId(EventId));

            // The event ends; back on the map its final view grants the second place's reward.
            PassTime(End);
            Assert.Equal(LeaderboardState.Completed, State);
            int shuffles = Get<InventoryDataManager>().GetInventoryCountForPowerUp(PowerUpType.Shuffle);
            // The next level's settings lead home to the map.
            GameplayScene.Next();
            GameplayScene.Press(GameplayScene.Screen, "settingsButton");
            GameplayScene.Press(WaitFor<Popup.SettingsPopup>(), "button2GamePlayScreen");
            WaitFor<LeaderboardPopup>();
            Assert.Equal(LeaderboardState.Claimed, State);
            Assert.Equal(shuffles + 2, Get<InventoryDataManager>().GetInventoryCountForPowerUp(PowerUpType.Shuffle));

            PassTime(End + 7 * 86400);
            Assert.Null(State);
        }

        /// <summary>The server's answer to the game's leaderboard request, handed to the handler the game registered for it.</summary>
        private static void ServerAnswers(string action, string players)
        {
            var handler = ConnectionWrapper.ConnectionHandlers.Values.OfType<LeaderboardGameDataManager>().Single();
            handler.HandleServerResponse($"{{\"s\":true,\"a\":\"{action}\",\"d\":{{\"lbID\":\"{EventId}\",\"players\":\"{players}\"}}}}");
        }

        /// <summary>The clock moves to the time, as the time cheat moves it, and a second ticks, so the timers due by then fire.</summary>
        private static void PassTime(long timestamp)
        {
            TimeManager.Instance.UpdateTime(timestamp, true);
            PlayerLoop.RunFor(1.1f);
        }
    }

    public class PlayerNameTests : MetaGameTest
    {
        [Fact]
        public void TheNameEntryRefusesANameUnlessItIsThreeToFifteenLettersOrDigitsThenKeepsAndSavesIt()
        {
            GameplayScene.Start();
            string name = Get<GameStateManager>().GetPlayerName();
            bool entered = false;
            PSScreenManager.ShowPopup<LeaderboardNameEntryPopup>(new System.Action<bool>(ok => entered = ok));
            var popup = WaitFor<LeaderboardNameEntryPopup>();
            var input = (AdvancedInputField)GameplayScene.Field(popup, "inputField");
            var warning = (WELREREN.WELRERENText)GameplayScene.Field(popup, "warningMessage");

            foreach (var (typed, message) in new[]
            {
                ("Al", "Not enough characters."), ("Abcdefghijklmnop", "Character limit exceeded."), ("Ava_2", "Please use only Alpha-numerics."),
                ("Zoë", "Please use only Alpha-numerics."), ("BigWanker9", "Invalid name. Please avoid offensive words in your name.")
            })
            {
                input.Text = typed;
                // The player types, then taps Done (the button takes one tap a second).
                PlayerLoop.RunFor(1f);
                GameplayScene.Press(popup, "doneButton");
                Assert.Equal(message, warning.text);
            }
            Assert.Same(popup, PSScreenManager.GetTopMostBaseScreen());
            Assert.False(entered);
            Assert.Equal(name, Get<GameStateManager>().GetPlayerName());

            // Fifteen letters and digits, the spaces around them trimmed: the name is kept, the popup closes.
            input.Text = " Ava2026Players9 ";
            PlayerLoop.RunFor(1f);
            GameplayScene.Press(popup, "doneButton");
            Assert.True(entered);
            Assert.True(GameplayScene.RunUntil(() => !(PSScreenManager.GetTopMostBaseScreen() is LeaderboardNameEntryPopup), 10f), "the popup stayed open");
            GameplayScene.Restart();
            Assert.Equal("Ava2026Players9", Get<GameStateManager>().GetPlayerName());
        }
    }
}
