// Stand-in for Unity Addressables / ResourceManagement: operation handles. An operation finishes on
// the main thread at the next frame (or at once through WaitForCompletion), as on a device.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;
        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : IsDone ? 1f : 0f;
    }

    /// <summary>One load: its work runs when it completes, at the next frame or on WaitForCompletion.</summary>
    internal sealed class Operation
    {
        private static int _nextId = 1;
        private readonly Func<object> _work;
        private readonly TaskCompletionSource<object> _tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        public readonly int Id = _nextId++;
        public AsyncOperationStatus Status;
        public object Result;
        public Exception Exception;
        public bool Released;
        public event Action<Operation> Completed;

        public Operation(Func<object> work)
        {
            _work = work;
            PlayerLoop.Post(Complete);
        }

        public bool IsDone => Status != AsyncOperationStatus.None;
        public Task<object> Task => _tcs.Task;

        public void Complete()
        {
            if (IsDone) return;
            try
            {
                Result = _work();
                Status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                Exception = e;
                Status = AsyncOperationStatus.Failed;
                Debug.LogError(e.Message);
            }
            Completed?.Invoke(this);
            _tcs.TrySetResult(Status == AsyncOperationStatus.Succeeded ? Result : null);
        }
    }

    public struct AsyncOperationHandle
    {
        internal readonly Operation Op;

        internal AsyncOperationHandle(Operation op) => Op = op;

        public bool IsValid() => Op != null && !Op.Released;
        public bool IsDone => Op != null && Op.IsDone;
        public AsyncOperationStatus Status => Op?.Status ?? AsyncOperationStatus.None;
        /// <summary>
        /// PercentComplete in this stub is only ever 0 or 1, while Addressables reports the
        /// fraction done as a load runs.
        /// </summary>
        public float PercentComplete => IsDone ? 1f : 0f;
        public object Result => Op?.Result;
        public Exception OperationException => Op?.Exception;
        public Task<object> Task => Op?.Task;

        /// <summary>
        /// TotalBytes and DownloadedBytes always stay 0 here, so Percent falls back to 0 or 1 by
        /// IsDone. Addressables fills in the byte counts of a remote download.
        /// </summary>
        public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = IsDone };

        public object WaitForCompletion()
        {
            Op?.Complete();
            return Result;
        }

        public override int GetHashCode() => Op?.Id ?? 0;
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly Operation Op;
        private Task<TObject> _typedTask;

        internal AsyncOperationHandle(Operation op)
        {
            Op = op;
            _typedTask = null;
        }

        public bool IsDone => Op != null && Op.IsDone;
        public AsyncOperationStatus Status => Op?.Status ?? AsyncOperationStatus.None;
        public float PercentComplete => IsDone ? 1f : 0f;
        public TObject Result => Op?.Result is TObject r ? r : default;
        public Exception OperationException => Op?.Exception;

        /// <summary>Ends on the caller's main thread (its frame), not on a pool thread, as the load itself does.</summary>
        public Task<TObject> Task => _typedTask ??= Op.Task.ContinueWith(t => t.Result is TObject r ? r : default,
            CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously,
            SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default);

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.Op);

        public override int GetHashCode() => Op?.Id ?? 0;
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
        string PrimaryKey { get; }
        Type ResourceType { get; }
    }

    internal sealed class ResourceLocation : IResourceLocation
    {
        public ResourceLocation(string key, string path, Type type)
        {
            PrimaryKey = key;
            InternalId = path;
            ResourceType = type;
        }

        public string InternalId { get; }
        public string PrimaryKey { get; }
        public Type ResourceType { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; internal set; }

        public override int GetHashCode() => Scene.handle;
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }
        IEnumerable<object> Keys { get; }
    }
}
