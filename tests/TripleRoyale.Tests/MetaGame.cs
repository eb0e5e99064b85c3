using System.Threading.Tasks;
using ObsaRio.DependencyManagement;
using UnityEngine;
using Xunit;

namespace TripleRoyale.Tests
{
    /// <summary>
    /// The game around its levels, started as host/ starts it (GameplayScene.Start for a new player,
    /// StartReturning for a player on the saga map, Restart for the next start from the saved
    /// folder). Runtime values are set through the runtime wrapper's own restore call and put back at
    /// the end, experiments through GameplayScene.SetExperiment.
    /// </summary>
    public abstract class MetaGameTest : EngineTest
    {
        private bool _runtimeChanged;

        protected MetaGameTest()
        {
            PlayerLoop.Speed = float.PositiveInfinity;
        }

        public override void Dispose()
        {
            if (_runtimeChanged && RuntimeWrapper.Instance != null)
            {
                RestoreRuntime();
            }
            base.Dispose();
        }

        protected static T Get<T>() => DependencyProvider.GetInstanceAsSingle<T>();

        /// <summary>
        /// Runs frames until the task ends, giving up once ten seconds have passed both in simulated
        /// and in real time (file reads finish on other threads, at their own pace, while frames run
        /// unpaced); gives its result.
        /// </summary>
        internal static T Await<T>(Task<T> task)
        {
            Await((Task)task);
            return task.Result;
        }

        internal static void Await(Task task)
        {
            Assert.True(GameplayScene.RunUntil(() => task.IsCompleted, 10f), "the task did not end");
            task.GetAwaiter().GetResult();
        }

        /// <summary>Replaces the runtime values with these key/value pairs, as the runtime wrapper restores them.</summary>
        protected void SetRuntime(params (string key, string value)[] values)
        {
            _runtimeChanged = true;
            RestoreRuntime(values);
        }

        private static void RestoreRuntime(params (string key, string value)[] values)
        {
            var runtime = new JSONObject();
            foreach (var (key, value) in values) runtime.AddField(key, value);
            var saved = new JSONObject();
            saved.AddField("runtime", runtime);
            saved.AddField("lastUpdate", "1");
            saved.AddField("lastSyncStart", "0");
            saved.AddField("lastSync", "0");
            RuntimeWrapper.Instance.RestoreContent(saved, 0);
        }

        /// <summary>Moves the game's clock by whole days, as the time cheat does.</summary>
        protected static void PassDays(int days)
        {
            TimeManager.Instance.UpdateTime(PSUtil.GetCurrentTimestamp() + days * 86400L, true);
        }

        /// <summary>The live instance of a popup or screen the screen manager opened.</summary>
        protected static T Shown<T>() where T : Component
        {
            foreach (T candidate in Object.FindObjectsOfType<T>())
            {
                if (candidate.gameObject.activeInHierarchy) return candidate;
            }
            return null;
        }

        /// <summary>
        /// A device with a network: the game's own connectivity ping answers (every other request
        /// still fails), and the game's check sees it.
        /// </summary>
        protected static void GoOnline()
        {
            NetworkStandIn.PingsAnswered = true;
            ConnectionWrapper.IsInternetConnected(true);
            Assert.True(GameplayScene.RunUntil(() => ConnectionWrapper.IsInternetConnected(), 10f), "the ping did not answer");
        }

        /// <summary>Runs frames until the screen manager has opened and initialised a T on top, and gives it.</summary>
        protected static T WaitFor<T>() where T : Component
        {
            Assert.True(GameplayScene.RunUntil(() => PSScreenManager.GetTopMostBaseScreen() is T, 10f), typeof(T).Name + " was not opened");
            return (T)(Component)PSScreenManager.GetTopMostBaseScreen();
        }
    }
}
