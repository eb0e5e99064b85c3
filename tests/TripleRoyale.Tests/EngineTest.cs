using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TripleRoyale.Tests
{
    /// <summary>
    /// A fresh engine per test: an emptied save folder, no objects, simulated time at zero, and the
    /// game's bindings, singletons and static events of earlier tests forgotten. The game keeps the
    /// save folder's path for the whole process, so every test of a run shares one folder.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected static readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "tr-tests-" + Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            Environment.SetEnvironmentVariable("TRIPLEROYALE_SAVE_DIR", SaveFolder);
            if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
            PlayerLoop.Speed = 1f;
            PlayerLoop.Reset();
            NetworkStandIn.PingsAnswered = false;
            GameplayScene.ForgetEarlierStarts();
        }

        public virtual void Dispose()
        {
            GameplayScene.ForgetEarlierStarts();
            PlayerLoop.Reset();
            NetworkStandIn.PingsAnswered = false;
            if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
        }
    }
}
