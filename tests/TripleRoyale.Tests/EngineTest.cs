using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TripleRoyale.Tests
{
    /// <summary>A fresh engine per test: an empty save folder, no objects, simulated time at zero.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "tr-tests-" + Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            Environment.SetEnvironmentVariable("TRIPLEROYALE_SAVE_DIR", SaveFolder);
            PlayerLoop.Speed = 1f;
            PlayerLoop.Reset();
        }

        public virtual void Dispose()
        {
            PlayerLoop.Reset();
            if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
        }
    }
}
