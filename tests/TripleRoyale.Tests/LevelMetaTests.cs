using System.Linq;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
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

    public class TutorialTests : EngineTest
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
            GameplayScene.Start(RegisterTutorialPrefabs);
            PlayerLoop.RunFor(3f);
            Assert.Equal(1, DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>().GetCurrentLevel());
            Assert.False(DependencyProvider.GetInstanceAsSingle<TutorialManager>().IsAnyTutorialActive());
            Assert.Null(Object.FindObjectOfType<OverlapStyleTutorialPopup>());
        }
    }

    public class CheatTests : EngineTest
    {
        /// <summary>The cheats popup's prefab, its panel of cheats inside it.</summary>
        private static void RegisterCheatsPopup()
        {
            var popup = GameplayScene.Build<Popup.CheatsPopup>("CheatPopup");
            GameplayScene.Build<Cheats.GameCheats>("Cheats", popup.transform);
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
}
