using System;
using System.Globalization;
using UnityEngine;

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
            var gameManagerObject = new GameObject("GameManager");
            gameManagerObject.AddComponent<PSGameManager>();
            gameManagerObject.AddComponent<Core.GameManager>();
            var notificationObject = new GameObject("GameNotificationController");
            notificationObject.AddComponent<NotificationPackage.GameNotificationController>();
        }
    }
}
