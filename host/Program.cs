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
