using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using common_infra.Unity;
using Core;
using Data;
using Data.Download.ObsaRio;
using Data.Persistence;
using Data.Persistence.PersistenceManagers;
using DataDownloader.ObsaRio;
using NotificationPackage;
using Notifications;
using ObsaRio.AssetManagement;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UserLogin;
using UserPrivacy;
using WellaLor;
using Xunit;
using static TripleRoyale.Tests.MetaGameTest;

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
    /// The rules the services rest on, with the game's own managers bound as the start binds them;
    /// the privacy flow with the game started in-process as host/ starts it.
    /// </summary>
    public class ServicesRulesTests : EngineTest
    {
        /// <summary>
        /// A new install's saved data as Data.Game.Initialize binds it, for a player who has won
        /// the first levels.
        /// </summary>
        private static Game StartSavedData(int levelsWon)
        {
            typeof(Game).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // No job graph runs here: a start's graph left by another test is let go.
            PSJobManager.OnManagerInitComplete = null;
            PSGameUtil.Initialize();
            Game game = Game.Instance;
            game.Initialize();
            var progression = DependencyProvider.GetInstanceAsSingle<ProgressionBlobManager>();
            for (int level = 1; level <= levelsWon; level++)
            {
                progression.IncreaseLevelPlayCount(level);
                progression.SetLevelAttemptsToFirstWin(level);
            }
            return game;
        }

        /// <summary>The native callback handler and the connection wrapper, as GameManager creates them.</summary>
        private static GameObject BindConnection()
        {
            new GameObject(nameof(NativeCallbackHandler), typeof(NativeCallbackHandler));
            var gameObject = new GameObject("GameManager");
            gameObject.AddComponent<ConnectionWrapper>();
            return gameObject;
        }

        [Fact]
        public void AFacebookLoginThatIsRefusedLeavesAGuestWithProgressUntouched()
        {
            StartSavedData(2);
            var gameState = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            gameState.SetPlayerName("Ava");
            GameObject gameObject = BindConnection();
            gameObject.AddComponent<FacebookLogin>();
            PlayerLoop.RunFor(1f);
            bool failed = false;

            // As LoginPopup.OnClickFacebookLogin asks, then as the login goes on once online.
            LoginManager.Instance.PerformFbLogin(() => Assert.Fail("logged in"), () => failed = true);
            FacebookLogin.Instance.LoginFb();
            PlayerLoop.RunFor(1f);

            Assert.True(failed);
            Assert.False(UserWrapper.Instance.IsFbLoggedIn());
            Assert.Equal(UserWrapper.LoginTypeEnum.LOGIN_TYPE_GUEST, gameState.GetLoginType());
            Assert.Equal("Ava", gameState.GetPlayerName());
            Assert.Equal(2, DependencyProvider.GetInstanceAsSingle<ProgressionBlobManager>().GetTotalLevelsCleared());
        }

        /// <summary>
        /// The server's copy of the player's data as the game's "get" reply carries it: the blobs
        /// of the game's own save, with their update times.
        /// </summary>
        private static string ServerReply(JSONObject saved)
        {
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

        /// <summary>Local data with these levels won and boosters, against a server copy with its own.</summary>
        private static OutOfSyncManager.ResolutionState Resolve(int localLevels, int localUndo, int serverLevels, int serverUndo)
        {
            Game game = StartSavedData(serverLevels);
            DependencyProvider.GetInstanceAsSingle<AttributesDataManager>().SetUndoInventory(serverUndo);
            string reply = ServerReply(game.SaveContent(0));
            game = StartSavedData(localLevels);
            DependencyProvider.GetInstanceAsSingle<AttributesDataManager>().SetUndoInventory(localUndo);

            game.HandleServerResponse(reply);

            var state = DependencyProvider.GetInstanceAsSingle<OutOfSyncManager>().GetResolutionState();
            bool server = state == OutOfSyncManager.ResolutionState.Server;
            Assert.Equal(server ? serverLevels : localLevels, DependencyProvider.GetInstanceAsSingle<ProgressionBlobManager>().GetTotalLevelsCleared());
            Assert.Equal(server ? serverUndo : localUndo, DependencyProvider.GetInstanceAsSingle<AttributesDataManager>().GetUndoInventory());
            return state;
        }

        [Fact]
        public void OutOfSyncProgressGoesByLatestLevelThenBoosterTotals()
        {
            try
            {
                Assert.Equal(OutOfSyncManager.ResolutionState.Local, Resolve(3, 5, 2, 9));
                Assert.Equal(OutOfSyncManager.ResolutionState.Server, Resolve(2, 9, 3, 5));
                Assert.Equal(OutOfSyncManager.ResolutionState.Server, Resolve(2, 5, 2, 9));
                Assert.Equal(OutOfSyncManager.ResolutionState.Local, Resolve(2, 9, 2, 5));
                // A full tie decides nothing, and the local data is kept.
                Assert.Equal(OutOfSyncManager.ResolutionState.UnDecided, Resolve(2, 5, 2, 5));
            }
            finally
            {
                StartSavedData(0);
            }
        }

        [Fact]
        public void ReturningToTheGameClearsTheNotificationsShownMeanwhile()
        {
            new GameObject("GameNotificationController").AddComponent<GameNotificationController>();
            PlayerLoop.Step();
            var notifications = new GameNotifications();
            var onPause = (Action<bool>)Delegate.CreateDelegate(typeof(Action<bool>), notifications, "OnApplicationPause");
            var log = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (message, stack, type) => log.Add(message);
            try
            {
                // What a pause left: the early-session reminder, shown since, and the morning one,
                // which repeats.
                notifications.AddNotificationToList("Tile Match", string.Empty, DateTime.Now.AddMinutes(-1), 660, 4, string.Empty, -1, "notification_channel_1");
                notifications.AddNotificationToList("Tile Match", string.Empty, DateTime.Now.AddHours(-1), 3600, 1, string.Empty, 86400);
                NotificationWrapper.instance.SendNotification(notifications.GetAndroidNotificationList());

                // The return as GameManager raises it to GameNotifications.
                onPause(false);

                Assert.Contains("[NotificationWrapper] Displayed notification 4 cleared", log);
                Assert.DoesNotContain("[NotificationWrapper] Displayed notification 1 cleared", log);
            }
            finally
            {
                GameEvents.UnregisterFromApplicationPause(onPause);
            }
        }

        [Fact]
        public void ASavedConfigFileIsReadBeforeTheShippedOne()
        {
            var loader = new AddressableAssetLoader();
            var downloader = new AddressableAssetDownloader();
            DependencyProvider.BindInstanceAsSingle<IAssetProvider>(new AssetProvider(loader, downloader));
            BindConnection();
            try
            {
                // As ChapterConfigDataManager and LeaderboardGlobalConfigManager make them.
                var chapters = new PSTextConfigProvider<string>(string.Empty, file => 1, () => 1);
                var leaderboard = new PSUntrackedTextConfigProvider<string>("https://game-configs.example/", true, false);
                Assert.Contains("\"ccd\"", Await(chapters.GetTextConfig("AllChaptersConfigData_v0", 1)));
                Assert.Contains("\"config\"", Await(leaderboard.GetTextConfig("config.json")));

                File.WriteAllText(Path.Combine(Application.persistentDataPath, "AllChaptersConfigData_v0"), "{\"ccd\":[]}");
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "config.json"), "{}");

                Assert.Equal("{\"ccd\":[]}", Await(chapters.GetTextConfig("AllChaptersConfigData_v0", 1)));
                Assert.Equal("{}", Await(leaderboard.GetTextConfig("config.json")));
            }
            finally
            {
                DependencyProvider.UnbindInstanceAsSingle<IAssetProvider>();
            }
        }

        /// <summary>The privacy helper a new install has.</summary>
        private static PSPrivacyHelper NewPrivacyHelper()
        {
            typeof(PSPrivacyHelper).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return PSPrivacyHelper.Instance;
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
            NewPrivacyHelper();
            try
            {
                PlayerLoop.Speed = float.PositiveInfinity;
                GameplayScene.RegisterPrefabs();
                var prefab = GameplayScene.Build<PrivacyPolicyScreen>("PrivacyPolicyScreen");
                ((BaseScreenData)GameplayScene.Field(prefab, "baseScreenData")).sceneName = "Any";
                ((GameObject)GameplayScene.Field(prefab, "button")).AddComponent<Button>();
                foreach (string text in new[] { "title", "description", "description2", "buttonText" })
                {
                    GameplayScene.SetField(prefab, text, new GameObject(text).AddComponent<TMPro.TextMeshProUGUI>());
                }
                AddressablesContent.RegisterPrefab("PrivacyPolicyScreen", prefab.gameObject);
                bool asked = false;
                Application.logMessageReceived += (message, stack, type) => asked |= message.StartsWith("Sending request {\"c\":\"ip\",\"a\":\"privacy\"");
                Host.BootScene.Load();
                // The screen is shown once its Initialize (which ties the accept button) has run.
                Assert.True(GameplayScene.RunUntil(() => UnityEngine.Object.FindObjectOfType<PrivacyPolicyScreen>() is PrivacyPolicyScreen screen
                    && GameplayScene.Field(screen, "_audioManager") != null, 30f));
                GameplayScene.BuildScene();
                PlayerLoop.RunFor(5f);
                Assert.True(asked);
                Assert.Null(GameplayScene.Screen);

                // The player taps the privacy screen's accept button.
                var shown = UnityEngine.Object.FindObjectOfType<PrivacyPolicyScreen>();
                ((GameObject)GameplayScene.Field(shown, "button")).GetComponent<Button>().onClick.Invoke();

                GameplayScene.WaitForPlay();
            }
            finally
            {
                NewPrivacyHelper();
            }
        }

        [Fact]
        public void ConsentIsNotAskedInTheExcludedCountries()
        {
            PSPrivacyHelper privacy = NewPrivacyHelper();
            try
            {
                foreach (string country in new[] { "in", "ng", "au", "ca", "nz" })
                {
                    SetCountry(country);
                    Assert.False(privacy.BlockGameplay(), country);
                }
                SetCountry("us");
                Assert.True(privacy.BlockGameplay());
            }
            finally
            {
                NewPrivacyHelper();
            }
        }
    }
}
