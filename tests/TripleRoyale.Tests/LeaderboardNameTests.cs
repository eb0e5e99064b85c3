using System.Linq;
using AdvancedInputFieldPlugin;
using Data.Persistence.Blob.BlobData.Player;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using TripleRoyale.Leaderboard;
using TripleRoyale.Popup.LeaderBoard;
using TripleRoyale.Tile;
using UnityEngine;
using Utils;
using WELREREN;
using Xunit;
using static Signals.GameBoardSignals;

namespace TripleRoyale.Tests
{
    public class LeaderboardTests : GameModeTest
    {
        /// <summary>The shipped leaderboard config.json: one event, its preparation day, a week running, expiry 7 days after.</summary>
        private const string EventId = "lb_week_51";
        private const long Preparation = 1797120000, Start = 1797206400, End = 1797811200;

        private LeaderboardProgressionBlobManager _progression;

        private LeaderboardState? State => _progression.IsLeaderBoardPresent(EventId) ? _progression.GetLeaderboardState(EventId) : (LeaderboardState?)null;

        [Fact]
        public void AnEventBuildsItsBucketRanksThePlayersStarsAndRunsThroughItsStatesAsTimePasses()
        {
            StartGame(Preparation + 3600, "lb");
            Levels.GameCheatLevelToJump(30);
            var leaderboard = DependencyProvider.BindInstanceAsSingle(new LeaderboardManager());
            _progression = DependencyProvider.GetInstanceAsSingle<LeaderboardProgressionBlobManager>();
            Assert.True(GameplayScene.RunUntil(() => State == LeaderboardState.Preparation, 10f));
            var signals = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            signals.Fire<SignalGamePlayStarted>();
            Assert.Equal(1, _progression.GetLeaderboardPuzzleView(EventId));
            Assert.Equal(LeaderboardBuckets.C, _progression.GetLeaderboardBuckedId(EventId));

            // The players the fetch would bring, handed to the handler the game registered for "lb".
            var server = ConnectionWrapper.ConnectionHandlers.Values.OfType<LeaderboardGameDataManager>().Single();
            server.HandleServerResponse($"{{\"s\":true,\"a\":\"fetchPlayers\",\"d\":{{\"lbID\":\"{EventId}\",\"players\":\"ann_0_Ann,bob_0_Bob,cid_0_Cid\"}}}}");
            Assert.Equal(3, _progression.GetLeaderboardPlayerData(EventId).Count);

            PassTime(Start);
            Assert.Equal(LeaderboardState.Unlocked, State);
            Assert.False(leaderboard.IsLeaderBoardIntroPopupEligible());
            Levels.GameCheatLevelToJump(31);
            Assert.True(leaderboard.IsLeaderBoardIntroPopupEligible());
            leaderboard.MarkLeaderBoardActive();
            Assert.Equal(LeaderboardState.Active, State);

            // Level 31 begins online (the ping has not answered yet), two stars are matched and the level is won.
            new GameObject("Online").AddComponent<ConnectionWrapper>();
            signals.Fire(new SignalGamePlayInitializeStarted(31, GameplayModes.NormalGamePlay));
            Assert.True(leaderboard.CanShowLeaderboardStars());
            signals.Fire(new SignalTileMatched(Tiletype.eventStar, Vector3.zero));
            signals.Fire(new SignalTileMatched(Tiletype.eventStar, Vector3.zero));
            signals.Fire<SignalLevelWon>();
            var live = leaderboard.GetLiveLeaderboardManager();
            Assert.Equal(6, _progression.GetLeaderScoreForLeaderboardId(EventId));
            server.HandleServerResponse($"{{\"s\":true,\"a\":\"fetchScores\",\"d\":{{\"lbID\":\"{EventId}\",\"players\":\"ann_10,bob_4,cid_0\"}}}}");
            Assert.Equal(2, live.CurrentRank);

            PassTime(End);
            Assert.Equal(LeaderboardState.Completed, State);
            Assert.True(leaderboard.IsLeaderBoardFinalViewEligible());
            leaderboard.MarkLeaderBoardFinalViewClaimed();
            Assert.Equal(LeaderboardState.Claimed, State);

            bool expired = false;
            leaderboard.OnLeaderboardExpire += () => expired = true;
            PassTime(End + 7 * Day);
            Assert.True(expired);
            Assert.Null(State);
        }

        /// <summary>The clock moves to the given time and one second ticks, so the timers due by then fire.</summary>
        private static void PassTime(long timestamp)
        {
            SetTime(timestamp);
            PlayerLoop.RunFor(1.1f);
        }
    }

    public class PlayerNameTests : GameModeTest
    {
        [Fact]
        public void ANameIsRefusedWithItsErrorCodeUnlessItIsThreeToFifteenLettersOrDigitsThenItIsKeptAndSaved()
        {
            Assert.Equal(PlayerNameErrorCode.NameTooShort, PlayerNameChecker.IsNameCorrect("Al", 3, 15));
            Assert.Equal(PlayerNameErrorCode.NameTooLong, PlayerNameChecker.IsNameCorrect("Abcdefghijklmnop", 3, 15));
            Assert.Equal(PlayerNameErrorCode.NameSpecialCharacter, PlayerNameChecker.IsNameCorrect("Ava_2", 3, 15));
            Assert.Equal(PlayerNameErrorCode.NameSpecialCharacter, PlayerNameChecker.IsNameCorrect("Zoë", 3, 15));
            Assert.Equal(PlayerNameErrorCode.Success, PlayerNameChecker.IsNameCorrect("Abcdefghijklmno", 3, 15));

            StartGame(Noon);
            var names = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            names.SetPlayerName("Player1");
            DependencyProvider.BindInstanceAsSingle(new LeaderboardManager());
            // The name entry popup's prefab: the popup and the parts its fields refer to.
            var popup = GameplayScene.Wire(new GameObject("LeaderboardNameEntryPopup").AddComponent<LeaderboardNameEntryPopup>(), 0);
            bool entered = false;
            popup.Initialize(new System.Action<bool>(ok => entered = ok));
            var input = (AdvancedInputField)GameplayScene.Field(popup, "inputField");
            var warning = (WELRERENText)GameplayScene.Field(popup, "warningMessage");

            foreach (var (name, message) in new[] { ("Al", "Not enough characters."), ("Abcdefghijklmnop", "Character limit exceeded."), ("Ava 2", "Please use only Alpha-numerics.") })
            {
                input.Text = name;
                popup.ChangeName();
                Assert.Equal(message, warning.text);
                Assert.Equal("Player1", names.GetPlayerName());
            }
            Assert.False(entered);

            input.Text = " Ava2026 ";
            popup.ChangeName();
            Assert.True(entered);
            Assert.Equal("Ava2026", names.GetPlayerName());
            string saved = Data.Game.Instance.SaveContent(0).Print();
            Assert.Contains("Ava2026", PSUtil.UnescapeJsonString(saved));
        }
    }
}
