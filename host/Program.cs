using System;
using System.Globalization;
using System.Reflection;
using Ads.AdmonAds.Mediation;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace TripleRoyale.Host
{
    /// <summary>
    /// The engine's part of the start, and no more: the boot scene's objects, then the player loop
    /// until Application.Quit or the simulated seconds given on the command line, then the player
    /// leaves (pause, quit).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : float.PositiveInfinity;
            string speed = Environment.GetEnvironmentVariable("TRIPLEROYALE_SPEED");
            if (!string.IsNullOrEmpty(speed))
            {
                PlayerLoop.Speed = float.Parse(speed, CultureInfo.InvariantCulture);
            }
            PlayerLoop.Reset();
            BootScene.Load();
            PlayerLoop.RunFor(seconds);
            PlayerLoop.Shutdown();
            Console.Out.Flush();
            return 0;
        }
    }

    /// <summary>The objects the boot scene holds: nothing in the game's code creates them.</summary>
    public static class BootScene
    {
        public static void Load()
        {
            AddAdsController();
            var gameManagerObject = new GameObject("GameManager");
            gameManagerObject.AddComponent<PSGameManager>();
            gameManagerObject.AddComponent<Core.GameManager>();
            var notificationObject = new GameObject("GameNotificationController");
            notificationObject.AddComponent<NotificationPackage.GameNotificationController>();
            AddSceneObjects();
        }

        /// <summary>
        /// The objects the game finds in its scenes, as the scenes hold them: every screen's scene is
        /// "Any" (none is loaded), so the gameplay scene's GameSceneManager, its main camera with the
        /// viewport handler and a 2D raycaster, and the saga map's LLPSceneManager are here from the start.
        /// </summary>
        public static void AddSceneObjects()
        {
            var scenes = new GameObject("Scenes");
            scenes.SetActive(false);
            var gameScene = new GameObject("GameSceneManager");
            gameScene.transform.SetParent(scenes.transform, false);
            var gameSceneManager = PrefabBuilder.Wire(gameScene.AddComponent<TripleRoyale.GameBoard.GameSceneManager>());
            var camera = (Camera)typeof(TripleRoyale.GameBoard.GameSceneManager).GetField("sceneCamera", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gameSceneManager);
            camera.gameObject.tag = "MainCamera";
            camera.gameObject.AddComponent<TripleRoyale.Reponsive.CameraViewPortHandler>();
            camera.gameObject.AddComponent<UnityEngine.EventSystems.Physics2DRaycaster>();
            var llpScene = new GameObject("LLPSceneManager");
            llpScene.transform.SetParent(scenes.transform, false);
            PrefabBuilder.Wire(llpScene.AddComponent<TripleRoyale.LLPScene.LLPSceneManager>());
            scenes.SetActive(true);
        }

        /// <summary>The ads controller, with its Android ad network config as the scene serializes it.</summary>
        public static AdsController AddAdsController()
        {
            var adsController = new GameObject("AdsController").AddComponent<AdsController>();
            AsyncOperationHandle adsConfig = Addressables.LoadAssetAsync<AdNetworkConfigScriptableObject>("AdNetworkConfigScriptableObject");
            typeof(AdsController).GetField("scriptableObjectAndroid", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(adsController, adsConfig.WaitForCompletion());
            return adsController;
        }
    }
}
