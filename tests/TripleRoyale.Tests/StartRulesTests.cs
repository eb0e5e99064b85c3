/*
 * Tests start order, saving and experiments against the game's static managers and events. The
 * first test builds a small dependency graph of recording managers, starts it through PSJobManager
 * and checks the recorded start order and how often the all-inited event fires. The save tests
 * cover three things: restoring the game blob after the live state has changed, resetting so that
 * each file holds a single module, and reading malformed, unrelated or absent files. The
 * experiment tests decode config strings, then check weighted allocation, reallocation across
 * versions and a serialisation round trip.
 */
using System.Collections.Generic;
using System.IO;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using UnityEngine;
using Xunit;
using static TripleRoyale.Tests.MetaGameTest;

namespace TripleRoyale.Tests
{
    public class JobManagerTests : EngineTest
    {
        /// <summary>
        /// Shares one list with its siblings, so the order of entries in that list is the order in
        /// which the managers were initialised.
        /// </summary>
        private class RecordingManager : BaseManager
        {
            private readonly string _name;
            private readonly List<string> _order;

            public RecordingManager(string name, List<string> order)
            {
                _name = name;
                _order = order;
            }

            public override void Initialize()
            {
                _order.Add(_name);
                base.Initialize();
            }
        }

        [Fact]
        public void ManagersStartAfterTheirDependenciesAndAllInitedIsRaisedOnce()
        {
            PSGameUtil.Initialize();
            new GameObject("Jobs").AddComponent<PSJobManager>();
            var order = new List<string>();
            var user = new RecordingManager("user", order);
            var game = new RecordingManager("game", order);
            var track = new RecordingManager("track", order);
            var runtime = new RecordingManager("runtime", order);
            // The graph is: track needs user and game, game needs user, and user and runtime need
            // nothing. Runtime may therefore appear anywhere in the order.
            PSJobManager.AddDependency(track, new List<PSJobManager.IManager> { user, game });
            PSJobManager.AddDependency(game, new List<PSJobManager.IManager> { user });
            PSJobManager.AddDependency(user, new List<PSJobManager.IManager>());
            PSJobManager.AddDependency(runtime, new List<PSJobManager.IManager>());
            int allInited = 0;
            // Counts every raise of the event, so the final check also catches a second raise.
            PrireBexEvents.OnAllEntitiesInited onInited = _ => allInited++;
            PrireBexEvents.onAllEntitiesInited += onInited;
            try
            {
                PSJobManager.InitializeManagers();
                // Gives the engine loop time to run before the asserts read the results.
                PlayerLoop.RunFor(0.5f);
            }
            finally
            {
                // Both cleanups sit in the finally block, so neither the handler nor the static
                // callback outlives this test if startup throws.
                PrireBexEvents.onAllEntitiesInited -= onInited;
                PSJobManager.OnManagerInitComplete = null;
            }

            // Expects four entries, one for each manager added.
            Assert.Equal(4, order.Count);
            Assert.True(order.IndexOf("user") < order.IndexOf("game"));
            Assert.True(order.IndexOf("game") < order.IndexOf("track"));
            Assert.Equal(1, allInited);
        }
    }

    public class SaveDataTests : EngineTest
    {
        [Fact]
        public void GameBlobsSurviveASaveAndRestore()
        {
            PSGameUtil.Initialize();
            Data.Game game = Data.Game.Instance;
            game.Initialize();
            var gameState = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            gameState.SetPlayerName("Ava");
            gameState.IncrementSessionsForDay();
            // Reads the count after the increment; the restore must bring this value back.
            int sessions = gameState.GetSessionsForDay();
            string saved = game.SaveContent(0).Print();

            // Changes the state after saving, so the asserts only pass if the restore overwrites
            // it.
            gameState.SetPlayerName("Someone else");
            gameState.IncrementSessionsForDay();
            game.RestoreContent(new JSONObject(saved), 0);

            // Fetches the instance again, so the asserts read whatever the provider holds after
            // the restore.
            gameState = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            Assert.Equal("Ava", gameState.GetPlayerName());
            Assert.Equal(sessions, gameState.GetSessionsForDay());
        }

        [Fact]
        public void AResetWritesEachFileWithItsOwnModuleOnly()
        {
            GameplayScene.Start();
            PrireBexEvents.RaiseOnAllEntitiesReset();

            foreach (string file in new[] { "playerInfo.dat", "gameInfo.dat", "expinfo.dat", "track.dat" })
            {
                var saved = new JSONObject(File.ReadAllText(PSUtil.GetInternalFilePathForStorage(file)));
                // Each file must hold only scriptsData, and exactly one module inside it.
                Assert.Equal(new[] { "scriptsData" }, saved.keys);
                Assert.Single(saved.GetField("scriptsData").keys);
            }
        }

        [Fact]
        public void ASaveFileThatFailsToReadGivesNoContent()
        {
            string folder = Application.persistentDataPath;
            // Truncated JSON, which must fail to parse.
            File.WriteAllText(Path.Combine(folder, "broken.dat"), "{\"scriptsData\": {\"Game\": ");
            // Valid JSON without scriptsData.
            File.WriteAllText(Path.Combine(folder, "other.dat"), "{\"somethingElse\": {}}");
            File.WriteAllText(Path.Combine(folder, "good.dat"), "{\"scriptsData\": {\"Game\": {\"lastSync\": \"7\"}}}");

            // Malformed, unrelated and absent files all give null; only a file with scriptsData
            // yields its content.
            Assert.Null(Await(PSGameManager.GetPlayerContent("broken.dat")));
            Assert.Null(Await(PSGameManager.GetPlayerContent("other.dat")));
            Assert.Null(Await(PSGameManager.GetPlayerContent("missing.dat")));
            Assert.Equal("7", Await(PSGameManager.GetPlayerContent("good.dat")).GetField("Game").GetField("lastSync").str);
        }
    }

    public class ExperimentTests : EngineTest
    {
        [Fact]
        public void AllocationFollowsTheVariantWeights()
        {
            // A weight list of [0,0,1] puts all weight on index 2. An all-zero list falls back to
            // 0, and a string with too few fields decodes to null.
            Assert.Equal(2, Experiment.DecodeFromConfig("game_bg_tint:-3:100:1:1:[0.00,0.00,1.00]").AllocateVariant());
            Assert.Equal(0, Experiment.DecodeFromConfig("level1_ftue:-6:100:1:1:[1.00,0.00,0.00]").AllocateVariant());
            Assert.Equal(0, Experiment.DecodeFromConfig("nothing_hit:-6:100:1:1:[0.00,0.00]").AllocateVariant());
            Assert.Null(Experiment.DecodeFromConfig("too:short"));

            // A new version without the variant a player had rolls them again among its own.
            Experiment had = Experiment.DecodeFromConfig("level_outro:-2:100:1:1:[0.00,0.00,1.00]");
            // Under [0,0,1] this allocates variant 2, which the newer two-weight version lacks.
            // The newer version's only weight is at index 1, so reallocation gives 1.
            had.AllocateVariant();
            Assert.Equal(1, Experiment.DecodeFromConfig("level_outro:-3:100:1:1:[0.00,1.00]").ReallocateVariant(had));
        }

        [Fact]
        public void AnAllocatedVariantSurvivesSerialisation()
        {
            Experiment experiment = Experiment.DecodeFromConfig("level_outro:-2:100:1:1:[0.00,1.00]");
            experiment.AllocateVariant();

            // The round trip must keep the name, the chosen variant and the negative version.
            Experiment restored = Experiment.Deserialise(experiment.Serialise());

            Assert.Equal("level_outro", restored.ExpName);
            Assert.Equal(1, restored.GetChosenVariant());
            Assert.Equal(-2, restored.Version);
        }
    }
}
