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
    /// <summary>
    /// The gameplay scene's camera holds a Physics2DRaycaster (the tutorial switches it off and on);
    /// GameplayScene builds the scene's camera without one, so this adds it once the scene is there.
    /// </summary>
    public class SceneCameraRaycaster : MonoBehaviour
    {
        private void Update()
        {
            Camera main = Camera.main;
            if (main != null && main.GetComponent<Physics2DRaycaster>() == null)
            {
                main.gameObject.AddComponent<Physics2DRaycaster>();
            }
        }
    }

    public class TutorialTests : MetaGameTest
    {
        /// <summary>The tutorial's prefabs: its overlay camera and popup, and raycasters on the canvases it blocks.</summary>
        private static void RegisterTutorialPrefabs()
        {
            var uiSystem = GameplayScene.Build<UISystem>("UISystem");
            foreach (Transform canvas in new[] { uiSystem.tweenedCanvas, uiSystem.unstrechedTweenedCanvas, uiSystem.popupCanvas, uiSystem.unstrechedPopupCanvas })
            {
                canvas.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080f, 1920f);
                canvas.gameObject.AddComponent<GraphicRaycaster>();
            }
            AddressablesContent.RegisterPrefab("UISystem", uiSystem.gameObject);
            AddressablesContent.RegisterPrefab("TutorialCamera", GameplayScene.Build<Camera>("TutorialCamera").gameObject);
            new GameObject("SceneCameraRaycaster").AddComponent<SceneCameraRaycaster>();
            AddressablesContent.RegisterPrefab("OverlayStyleTutorial", GameplayScene.Build<OverlapStyleTutorialPopup>("OverlayStyleTutorial").gameObject);
        }

        private static Tile.Tile MarkedTile() =>
            Object.FindObjectsOfType<HandTutorialMarker>().Select(m => m.GetComponentInParent<Tile.Tile>()).FirstOrDefault(t => t != null);

        [Fact]
        public void ANewPlayersTutorialEndsWhenItsTilesArePlayedAndIsNotShownAgain()
        {
            GameplayScene.Start(RegisterTutorialPrefabs);
            var tutorial = DependencyProvider.GetInstanceAsSingle<TutorialManager>();
            Assert.True(GameplayScene.RunUntilRealTime(() => Object.FindObjectOfType<OverlapStyleTutorialPopup>() != null, 10f));
            Assert.True(tutorial.IsAnyTutorialActive());

            for (int step = 0; step < 3 && tutorial.IsAnyTutorialActive(); step++)
            {
                Assert.True(GameplayScene.RunUntilRealTime(() => MarkedTile() != null, 10f), "no tile is marked");
                GameplayScene.Tap(MarkedTile());
            }

            Assert.False(tutorial.IsAnyTutorialActive());
            Assert.Null(Object.FindObjectOfType<OverlapStyleTutorialPopup>());
            Assert.True(DependencyProvider.GetInstanceAsSingle<TutorialPersistenceManager>().CheckIfTutorialSeen(TutorialKey.Level1Variant0));

            // The player leaves before winning level 1; the next start sends them back to it, without the tutorial.
            PlayerLoop.Shutdown();
            PlayerLoop.Reset();
            FreshProcess();
            GameplayScene.Start(RegisterTutorialPrefabs);
            PlayerLoop.RunFor(3f);
            Assert.Equal(1, DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>().GetCurrentLevel());
            Assert.False(DependencyProvider.GetInstanceAsSingle<TutorialManager>().IsAnyTutorialActive());
            Assert.Null(Object.FindObjectOfType<OverlapStyleTutorialPopup>());
        }
    }

    public class CheatTests : MetaGameTest
    {
        /// <summary>The cheats popup's prefab, its panel of cheats inside it.</summary>
        private static void RegisterCheatsPopup()
        {
            var popup = GameplayScene.Build<Popup.CheatsPopup>("CheatPopup");
            var cheats = GameplayScene.Build<Cheats.GameCheats>("Cheats", popup.transform);
            var label = new GameObject("deviceTimeButtonText");
            label.transform.SetParent(cheats.transform, false);
            GameplayScene.SetField(cheats, "deviceTimeButtonText", label.AddComponent<TMPro.TextMeshProUGUI>());
            AddressablesContent.RegisterPrefab("CheatPopup", popup.gameObject);
        }

        [Fact]
        public void TheJumpToLevelCheatWinsTheLevelsBeforeItAndOpensTheLevel()
        {
            GameplayScene.Start(RegisterCheatsPopup);
            GameplayScene.Screen.OpenCheat();
            Assert.True(GameplayScene.RunUntilRealTime(() => Object.FindObjectOfType<Cheats.GameCheats>() != null, 10f));
            var cheats = Object.FindObjectOfType<Cheats.GameCheats>();
            ((TMPro.TMP_InputField)GameplayScene.Field(cheats, "levelToJumpTo")).text = "4";

            cheats.JumpToLevel();
            Assert.True(GameplayScene.RunUntilRealTime(() => Object.FindObjectOfType<Cheats.GameCheats>() == null, 10f));
            GameplayScene.WaitForPlay();

            var levels = DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
            Assert.Equal(4, levels.GetCurrentLevel());
            Assert.True(levels.IsLevelWon(1, 1));
            Assert.True(levels.IsLevelWon(2, 3));
            Assert.False(levels.IsLevelWon(2, 4));
        }
    }

    public class StreakTests : MetaGameTest
    {
        private static void RegisterStreakPrefabs()
        {
            var view = GameplayScene.Build<Streak.StreakViewController>("StreakViewController");
            // One colour per streak level.
            GameplayScene.SetField(view, "effectColours", Enumerable.Repeat(Color.white, 5).ToList());
            AddressablesContent.RegisterPrefab("StreakViewController", view.gameObject);
            AddressablesContent.RegisterPrefab("ZenPointHolder", GameplayScene.Build<Streak.ZenGarden.ZenPointHolder>("ZenPointHolder").gameObject);
            AddressablesContent.RegisterPrefab("ZenPoint", GameplayScene.Build<Streak.ZenGarden.ZenPoint>("ZenPoint").gameObject);
            AddressablesContent.RegisterPrefab("ZenPointCount", GameplayScene.Build<Streak.ZenGarden.ZenPointCount>("ZenPointCount").gameObject);
        }

        private static int StreakCount() => (int)GameplayScene.Field(Get<Streak.StreakSystemManager>(), "_streakCount");

        /// <summary>Plays the next moves until the level has made this many matches.</summary>
        private static void PlayUntilMatches(int matches)
        {
            while (GameplayScene.Registry.GetNumberOfMatchesDoneInLevel() < matches)
            {
                GameplayScene.Tap(GameplayScene.NextMove());
            }
        }

        [Fact]
        public void TheStreakGrowsWithMatchesEndsOnALossAndItsZenPointsAreBankedAndSavedOnAWin()
        {
            GameplayScene.Start(RegisterStreakPrefabs);
            GameplayScene.SetExperiment("streak_system", 2);
            SetRuntime(("st", "30"));
            GameplayScene.PlayUpToLevel(2);
            var zen = Get<Streak.ZenGarden.ZenGardenManager>();

            PlayUntilMatches(1);
            Assert.Equal(1, StreakCount());
            Assert.Equal(1, zen.GetZenPointsScored());
            PlayUntilMatches(2);
            Assert.Equal(2, StreakCount());
            Assert.Equal(3, zen.GetZenPointsScored());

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
            while (registry.GetTilesOfTileRack().Count < 7)
            {
                var rack = registry.GetTilesOfTileRack().GroupBy(t => t.Tiletype).ToDictionary(g => g.Key, g => g.Count());
                GameplayScene.Tap(registry.GetPlayableTilesInPlayArea()
                    .Where(t => !rack.TryGetValue(t.GetTileType(), out int n) || n < 2)
                    .OrderBy(t => rack.TryGetValue(t.GetTileType(), out int n) ? n : 0).First());
            }
            PlayerLoop.RunFor(3f);
            Assert.False(GameplayScene.IsPlaying());
            Assert.Equal(0, StreakCount());

            PlayerLoop.Shutdown();
            Assert.Equal(scored, (int)GameplayScene.SavedBlob("PLAY")["a"]["zp"]);
        }
    }

    public class LandingScreenTests : MetaGameTest
    {
        /// <summary>
        /// The landing screens' prefabs (saga map with its node paths, home screen) and the landing
        /// scene's manager; their scene is "Any", so it is not loaded.
        /// </summary>
        private static void RegisterLandingScreens()
        {
            var path = GameplayScene.Build<Sagamap.SagamapNodePath>("SagamapNodePath");
            GameplayScene.SetField(path, "nodeViewHandlers", Enumerable.Range(0, 5)
                .Select(i => GameplayScene.Build<Sagamap.SagamapNodeViewHandler>("node" + i, path.transform)).ToList());
            var saga = GameplayScene.Build<Sagamap.SagamapScreen>("SagamapScreen");
            ((BaseScreenData)GameplayScene.Field(saga, "baseScreenData")).sceneName = "Any";
            var parameters = (Sagamap.SagamapNodeParams)GameplayScene.Field(GameplayScene.Field(saga, "sagamapScrollView"), "_Params");
            parameters.ItemPrefab = (RectTransform)path.transform;
            AddressablesContent.RegisterPrefab("SagamapScreen", saga.gameObject);
            AddressablesContent.RegisterPrefab("CloudSeparator", GameplayScene.Build<Sagamap.SagamapCloudSeparatorViewHandler>("CloudSeparator").gameObject);
            AddressablesContent.RegisterPrefab("pf_Hamster", GameplayScene.Build<Mascot.MascotManager>("pf_Hamster").gameObject);
            AddressablesContent.RegisterPrefab("pf_Trunk", GameplayScene.Build<SpriteRenderer>("pf_Trunk").gameObject);
            AddressablesContent.RegisterPrefab("NodeGiftBox", GameplayScene.Build<Sagamap.SagamapNodeGiftBoxHandler>("NodeGiftBox").gameObject);
            var home = GameplayScene.Build<HomeScreen.HomeScreen>("Homescreen");
            ((BaseScreenData)GameplayScene.Field(home, "baseScreenData")).sceneName = "Any";
            AddressablesContent.RegisterPrefab("Homescreen", home.gameObject);
            GameplayScene.Build<LLPScene.LLPSceneManager>("LLPSceneManager", new GameObject("LLPScene").transform);
        }

        /// <summary>The state a screen's state machine is in.</summary>
        private static object State(object screen, string machine)
        {
            object stateMachine = GameplayScene.Field(screen, machine);
            return stateMachine == null ? null : GameplayScene.Field(GameplayScene.Field(stateMachine, "<Machine>k__BackingField"), "_currentState");
        }

        private static Sagamap.SagamapNodeState NodeState(int level) =>
            (Sagamap.SagamapNodeState)GameplayScene.Field(Object.FindObjectsOfType<Sagamap.SagamapNodeViewHandler>().Single(n => n.Index == level), "_nodeState");

        [Fact]
        public void AReturningPlayerLandsOnTheSagaMapWithNodesFromProgressionOrOnTheHomeScreen()
        {
            GameplayScene.Start(RegisterLandingScreens);
            GameplayScene.PlayToEnd();
            PlayerLoop.RunFor(3f);
            PlayerLoop.Shutdown();
            PlayerLoop.Reset();
            FreshProcess();

            // A returning player is not sent into a level: the start opens the landing screen.
            GameplayScene.Start(RegisterLandingScreens, () => Object.FindObjectOfType<Sagamap.SagamapScreen>() is Sagamap.SagamapScreen landing
                && Sagamap.States.SagamapInitialized.Equals(State(landing, "_stateMachine")));
            var saga = Object.FindObjectOfType<Sagamap.SagamapScreen>();
            Assert.Equal("game_launch", GameplayScene.Field(saga, "_viewSource"));
            Assert.Equal(Sagamap.States.SagamapInitialized, State(saga, "_stateMachine"));
            Assert.True(((Sagamap.SagamapScrollView)GameplayScene.Field(saga, "sagamapScrollView")).Parameters.ScrollEnabled);
            Assert.Equal(Sagamap.SagamapNodeState.Completed, NodeState(1));
            Assert.Equal(Sagamap.SagamapNodeState.Active, NodeState(2));
            Assert.Equal(Sagamap.SagamapNodeState.MileStone, NodeState(3));
            Assert.Equal(Sagamap.SagamapNodeState.Locked, NodeState(4));

            GameplayScene.SetExperiment("llpscreen", 1);
            PSScreenManager.ShowLLPScreen("settings");
            Assert.True(GameplayScene.RunUntilRealTime(() => Object.FindObjectOfType<HomeScreen.HomeScreen>() is HomeScreen.HomeScreen home
                && HomeScreen.HomeScreenStates.SagaMapInitialized.Equals(State(home, "_homeScreenStateMachine")), 10f));
            var progress = (DS.CommonUI.CurrentMaxSlider)GameplayScene.Field(Object.FindObjectOfType<HomeScreen.HomeScreen>(), "progressBar");
            Assert.Equal(1f, progress.CurrentProgress);
            Assert.Equal(3f, progress.MaxProgress);
        }
    }
}
