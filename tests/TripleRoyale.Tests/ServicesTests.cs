using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using common_infra.Unity;
using Core;
using Data;
using Data.ConfigData.NormalChallengeConfigData;
using Data.LeaderBoard;
using Data.Persistence;
using Data.Persistence.PersistenceManagers;
using TripleRoyale.Leaderboard;
using UnityEngine;
using UserLogin;
using UserPrivacy;
using Xunit;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// The services as the started game runs them: each start in its own process (as StartTests
    /// does), seen through the game's own log, its requests and its save folder. Sign-in never
    /// logs in and every request ends offline.
    /// </summary>
    public class ServicesStartTests : IDisposable
    {
        private readonly string _saveFolder = Path.Combine(Path.GetTempPath(), "tr-services-" + Guid.NewGuid().ToString("N"));

        public ServicesStartTests()
        {
            Directory.CreateDirectory(_saveFolder);
        }

        public void Dispose()
        {
            if (Directory.Exists(_saveFolder)) Directory.Delete(_saveFolder, true);
        }

        private string StartGame(float seconds = 40f) => StartTests.StartGame(_saveFolder, seconds);

        /// <summary>The records ("tr") of the last tracking sync request the game sent.</summary>
        private static string LastTrackingSync(string log)
        {
            string line = log.Split('\n').Last(l => l.StartsWith("Sending request {\"c\":\"track\",\"a\":\"sync\""));
            return Regex.Match(line, "\"tr\":\"([^\"]*)\"").Groups[1].Value;
        }

        private static Match Scheduled(string log, int id, string channel)
        {
            Match match = Regex.Match(log, $"Scheduled notification {id} \"Tile Match\" on {channel} at (.+?)(, every (\\d+)s)?\\r?\\n");
            Assert.True(match.Success, $"notification {id} was not scheduled on {channel}");
            return match;
        }

        [Fact]
        public void LeavingTheGameSchedulesTheDaysNotificationsOnTheirChannels()
        {
            DateTime started = DateTime.Now;
            string log = StartGame();

            // Morning 1, afternoon 3 and evening 2 repeat daily on the default channel.
            Assert.EndsWith(" 08:00:00", Scheduled(log, 1, "notification_channel_0").Groups[1].Value);
            Assert.EndsWith(" 14:00:00", Scheduled(log, 3, "notification_channel_0").Groups[1].Value);
            Match evening = Scheduled(log, 2, "notification_channel_0");
            Assert.Equal(19, DateTime.Parse(evening.Groups[1].Value, CultureInfo.CurrentCulture).Hour);
            foreach (Match daily in new[] { Scheduled(log, 1, "notification_channel_0"), evening })
            {
                Assert.Equal("86400", daily.Groups[3].Value);
            }
            // A new player is near the end of the first chapter: the early-session reminder goes
            // on its own channel three minutes after leaving, once.
            Match early = Scheduled(log, 4, "notification_channel_1");
            Assert.False(early.Groups[2].Success);
            DateTime fire = DateTime.Parse(early.Groups[1].Value, CultureInfo.CurrentCulture);
            Assert.InRange(fire, started.AddMinutes(3), DateTime.Now.AddMinutes(4));
            // Off Android the permission prompt is ineligible for its OS version, and that is tracked.
            Assert.Contains(":notif_permission:notif_perm_ineligible:os_version:0::splash:", LastTrackingSync(log));
        }

        [Fact]
        public void TrackedEventsAreKeptAcrossARestartAndSentInTheNextSync()
        {
            StartGame();
            string saved = File.ReadAllText(Path.Combine(_saveFolder, "track.dat"));
            // Each record keeps the tracking id it was counted under: the first session's start,
            // with its time, and the experiments' chosen variants.
            string sessionStart = Regex.Match(saved, "[\\w-]+:session:start:\\d+:offline").Value;
            string rid = sessionStart.Split(':')[0];
            Assert.NotEmpty(sessionStart);
            Assert.Contains(rid + ":experiment:hint_system:-6:var1:", saved);

            string sent = LastTrackingSync(StartGame());

            Assert.Contains(sessionStart, sent);
            Assert.Contains(rid + ":experiment:hint_system:-6:var1:", sent);
            Assert.Contains(rid + ":experiment:level1_ftue:-6:control:", sent);
        }

        [Fact]
        public void OfflineTheShippedContentIsKeptAndTheConfigsLoadFromTheDataFolder()
        {
            string log = StartGame();

            // The chapter config is looked for in the save folder, then read from the data folder:
            // level 1 is found in chapter 1 of the shipped config.
            Assert.Contains("Could not find file '" + Path.Combine(_saveFolder, "AllChaptersConfigData_v0") + "'", log);
            Assert.Contains("Crashlytics.SetCustomKey current_group=1", log);
            Assert.DoesNotContain("This Level Number doesnt exist", log);
            // The leaderboard's config.json loads as well, the shipped level set is played and
            // nothing is downloaded.
            Assert.Contains(":content_load:leaderboard:config:success:", LastTrackingSync(log));
            Assert.Contains("Crashlytics.SetCustomKey current_level=1", log);
            Assert.DoesNotContain("download_manager", log);
        }
    }

    /// <summary>
    /// The rules the services rest on, in the game started in-process as host/ starts it.
    /// </summary>
    public class ServicesRulesTests : MetaGameTest
    {
        [Fact]
        public void AFacebookLoginThatIsRefusedLeavesAGuestWithProgressUntouched()
        {
            GameplayScene.StartReturning();
            GoOnline();
            var gameState = Get<GameStateManager>();
            string name = gameState.GetPlayerName();
            bool failed = false;

            // As LoginPopup.OnClickFacebookLogin asks; the player refuses Facebook's sign-in.
            LoginManager.Instance.PerformFbLogin(() => Assert.Fail("logged in"), () => failed = true);
            PlayerLoop.RunFor(1f);

            Assert.True(failed);
            Assert.Equal(UserWrapper.LoginTypeEnum.LOGIN_TYPE_GUEST, gameState.GetLoginType());
            Assert.Equal(name, gameState.GetPlayerName());
            Assert.Equal(1, Get<ProgressionBlobManager>().GetTotalLevelsCleared());
        }

        /// <summary>
        /// The server's copy of the player's data as the game's "get" reply carries it: the blobs
        /// of the game's own save, with their update times.
        /// </summary>
        private static string ServerReply()
        {
            JSONObject saved = Game.Instance.SaveContent(0);
            var data = new JSONObject();
            foreach (string blob in new[] { "PLAY", "PROG" })
            {
                data.AddField(blob, saved.GetField(blob).str);
                data.AddField(blob + "_lu", "5");
            }
            var reply = new JSONObject();
            reply.AddField("s", new JSONObject("true"));
            reply.AddField("c", "game");
            reply.AddField("a", "get");
            reply.AddField("d", data);
            return reply.Print();
        }

        /// <summary>The game takes the server's reply; the side it chose, and the levels won and undo boosters it then holds.</summary>
        private static (OutOfSyncManager.ResolutionState, int, int) Resolve(string reply)
        {
            Game.Instance.HandleServerResponse(reply);
            return (Get<OutOfSyncManager>().GetResolutionState(), Get<ProgressionBlobManager>().GetTotalLevelsCleared(), Get<AttributesDataManager>().GetUndoInventory());
        }

        private static void SetUndo(int undo) => Get<AttributesDataManager>().SetUndoInventory(undo);

        [Fact]
        public void OutOfSyncProgressGoesByLatestLevelThenBoosterTotals()
        {
            // Another device's saves, as the server keeps them: two levels won, then three.
            GameplayScene.Start();
            GameplayScene.PlayUpToLevel(3);
            SetUndo(5);
            string twoLevelsFiveUndo = ServerReply();
            SetUndo(9);
            string twoLevelsNineUndo = ServerReply();
            GameplayScene.PlayToEnd();
            PlayerLoop.RunFor(3f);
            SetUndo(5);
            string threeLevelsFiveUndo = ServerReply();

            // This device, a new install, has won two levels.
            PlayerLoop.Reset();
            Directory.Delete(SaveFolder, true);
            PlayerLoop.Reset();
            GameplayScene.Start();
            GameplayScene.PlayUpToLevel(3);

            // Equal levels go by booster totals; a full tie decides nothing, and the local data is kept.
            SetUndo(5);
            Assert.Equal((OutOfSyncManager.ResolutionState.UnDecided, 2, 5), Resolve(twoLevelsFiveUndo));
            SetUndo(9);
            Assert.Equal((OutOfSyncManager.ResolutionState.Local, 2, 9), Resolve(twoLevelsFiveUndo));
            SetUndo(5);
            Assert.Equal((OutOfSyncManager.ResolutionState.Server, 2, 9), Resolve(twoLevelsNineUndo));
            // The latest level goes first, whatever the boosters.
            Assert.Equal((OutOfSyncManager.ResolutionState.Server, 3, 5), Resolve(threeLevelsFiveUndo));
            Assert.Equal((OutOfSyncManager.ResolutionState.Local, 3, 5), Resolve(twoLevelsNineUndo));
        }

        [Fact]
        public void ReturningToTheGameClearsTheReminderShownMeanwhileAndSchedulesNothing()
        {
            GameplayScene.Start();
            var log = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (message, stack, type) => log.Add(message);
            // The game's clock is set back ten minutes (as the time cheat sets it) before the
            // player leaves: by the device's clock, the early-session reminder, due three minutes
            // after leaving, has been shown by the time the player returns.
            TimeManager.Instance.UpdateTime(PSUtil.GetCurrentTimestamp() - 600, true);
            GameEvents.RaiseOnApplicationPause(true);
            Assert.Contains(log, m => m.StartsWith("[NotificationWrapper] Scheduled notification 4 "));
            log.Clear();

            // The return, as GameManager raises it.
            GameEvents.RaiseOnApplicationPause(false);

            Assert.Contains("[NotificationWrapper] Displayed notification 4 cleared", log);
            Assert.DoesNotContain(log, m => m.StartsWith("[NotificationWrapper] Scheduled"));
        }

        [Fact]
        public void AReminderWhoseTimeHasPassedTodayIsScheduledForTomorrow()
        {
            GameplayScene.Start();
            var log = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (message, stack, type) => log.Add(message);
            // The player leaves forty minutes after the morning reminder's time.
            DateTime today = DateTime.Today;
            TimeManager.Instance.UpdateTime(new DateTimeOffset(today.AddHours(8).AddMinutes(40)).ToUnixTimeSeconds(), true);
            GameEvents.RaiseOnApplicationPause(true);

            Assert.Contains(log, m => m.StartsWith("[NotificationWrapper] Scheduled notification 1 ") && m.Contains(" at " + today.AddDays(1).AddHours(8) + ","));
        }

        [Fact]
        public void ASavedConfigFileIsReadBeforeTheShippedOne()
        {
            GameplayScene.Start();
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "AllChaptersConfigData_v0"), "{\"ccd\":[{\"cno\":1,\"sl\":1,\"el\":99}]}");
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "config.json"), "{\"config\":[{\"eventId\":\"saved\"}]}");

            // The managers load their configs again, as the start loads them.
            var chapters = (ChapterConfigDataManager)GameplayScene.Field(Get<NormalChallengeDataManager>(), "_chapterConfigDataManager");
            Await(chapters.LoadChapterInfos());
            var leaderboard = (LeaderboardGlobalConfigManager)GameplayScene.Field(Get<LeaderboardManager>(), "_leaderboardGlobalConfigManager");
            LeaderboardGlobalConfigData config = Await(leaderboard.FetchLeaderConfig());

            Assert.Equal(1, chapters.GetChapterCount());
            Assert.Equal("saved", config.AllLeaderConfigData.Single().EventId);
        }

        private static void SetCountry(string country)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "countryConfig.txt"), country);
        }

        [Fact]
        public void WhereConsentIsRequiredPlayWaitsForThePrivacyScreenAndAcceptingOpensTheGame()
        {
            SetCountry("us");
            bool asked = false;
            Application.logMessageReceived += (message, stack, type) => asked |= message.StartsWith("Sending request {\"c\":\"ip\",\"a\":\"privacy\"");
            // The screen is shown once its Initialize (which ties the accept button) has run.
            GameplayScene.Start(() => UnityEngine.Object.FindObjectOfType<PrivacyPolicyScreen>() is PrivacyPolicyScreen screen
                && GameplayScene.Field(screen, "_audioManager") != null);
            PlayerLoop.RunFor(5f);
            Assert.True(asked);
            Assert.Null(GameplayScene.Screen);

            // The player taps the privacy screen's accept button.
            var shown = UnityEngine.Object.FindObjectOfType<PrivacyPolicyScreen>();
            GameplayScene.Press(shown, "button");

            GameplayScene.WaitForPlay();

            // The server reports a newer policy: the next start's privacy screen takes it as
            // accepted and goes on to play, and the start after that is not held again.
            UserWrapper.Instance.HandleServerResponse("{\"a\":\"privacy\",\"d\":{\"v\":\"2\",\"p\":\"gdpr\"}}");
            Assert.True(PSPrivacyHelper.Instance.BlockGameplay());
            GameplayScene.Restart();
            bool held = false;
            GameplayScene.Restart(() =>
            {
                held |= UnityEngine.Object.FindObjectOfType<PrivacyPolicyScreen>() != null;
                return GameplayScene.IsPlaying();
            });
            Assert.False(held);
        }

        [Fact]
        public void ConsentIsNotAskedInTheExcludedCountries()
        {
            PSPrivacyHelper privacy = PSPrivacyHelper.Instance;
            foreach (string country in new[] { "in", "ng", "au", "ca", "nz" })
            {
                SetCountry(country);
                Assert.False(privacy.BlockGameplay(), country);
            }
            SetCountry("us");
            Assert.True(privacy.BlockGameplay());
        }
    }
}
