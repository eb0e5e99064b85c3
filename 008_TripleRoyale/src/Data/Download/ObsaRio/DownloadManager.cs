/*
 * Runs downloads one at a time over the asset provider. RequestDownload enqueues requests that are
 * unique by key, and TriggerNextDownload starts the queue head when the device is online and
 * nothing is running. The head stays in the queue until the success or failure handler removes it
 * and starts the next one. Sizes are cached per key and zeroed after success. Connectivity changes
 * mark the running download Paused or Active, or start an idle queue. CheckForContentUpdate
 * refreshes the provider and then notifies the registered content downloaders.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;

namespace Data.Download.ObsaRio
{
    public class DownloadManager : IDisposable
    {
        private IAssetProvider _assetProvider;
        private Queue<DownloadableObject> _downloadableObjects;
        private DownloadableObject _currentDownloadableObject;

        private float _currentDownloadProgress;
        private readonly Dictionary<object, long> _downloadSizeMap;

        private DownloadManagerDelegates.OnDownloadProgressChange _onProgressChanged;
        private DownloadManagerDelegates.OnDownloadStateChange _onDownloadStateChange;
        
        private DownloadState _currentDownloadState;

        /// <summary>
        /// This property is setter-only, and every assignment notifies all state listeners with the
        /// current item's key. When starting, it must be set after _currentDownloadableObject is
        /// assigned. When finishing, it is set after the item is cleared, so global listeners
        /// receive a null key. Reads go through the field.
        /// </summary>
        private DownloadState CurrentDownloadState
        {
            set
            {
                _currentDownloadState = value;
                _onDownloadStateChange?.Invoke(_currentDownloadableObject.Key, _currentDownloadState);
            }
        }

        private Action _onContentUpdate;

        public DownloadManager()
        {
            _downloadableObjects = new Queue<DownloadableObject>();
            _downloadSizeMap = new Dictionary<object, long>();
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();

            _currentDownloadableObject = default;
            ConnectionWrapper.OnInternetConnectivityChange += OnInternetStatusChange;
        }

        public void RegisterForContentChange(Action action)
        {
            _onContentUpdate += action;
        }

        public void UnregisterForContentChange(Action action)
        {
            _onContentUpdate -= action;
        }

        /// <summary>
        /// Awaits the provider's update check before notifying, so the content-change listeners run
        /// only after that check completes.
        /// </summary>
        public async Task CheckForContentUpdate()
        {
            await _assetProvider.CheckForAssetUpdate();
            _onContentUpdate?.Invoke();
        }

        /// <summary>
        /// Duplicates are judged by key alone, through DownloadableObject equality. A second
        /// request for a key that is already queued or downloading is dropped with a warning, and
        /// its callbacks are never called. The recorded key type is string whatever object is
        /// passed.
        /// </summary>
        public void RequestDownload(object key
            , string message
            , DownloadManagerDelegates.OnDownloadSuccess downloadSuccess
            , DownloadManagerDelegates.OnDownloadFailure downloadFailure
            , DownloadManagerDelegates.OnDownloadStateChange downloadState
            , DownloadManagerDelegates.OnDownloadProgressChange downloadProgress)
        {
            DownloadableObject downloadableObject = new DownloadableObject(key
                , typeof(string)
                , message
                , downloadSuccess
                , downloadFailure
                , downloadState
                , downloadProgress);

            if (_downloadableObjects.Contains(downloadableObject))
            {
                Debug.LogWarning("object download already in queue: " + key);
                return;
            }

            _downloadableObjects.Enqueue(downloadableObject);

            TriggerNextDownload();
        }
        
        /// <summary>
        /// Same flow as the single-key overload, tagged as IList&lt;object&gt;. Equality falls to
        /// the list's own Equals, which is reference identity for List&lt;T&gt; and arrays. So a
        /// new list holding the same items is not treated as a duplicate.
        /// </summary>
        public void RequestDownload(IList<object> key
            , string message
            , DownloadManagerDelegates.OnDownloadSuccess downloadSuccess
            , DownloadManagerDelegates.OnDownloadFailure downloadFailure
            , DownloadManagerDelegates.OnDownloadStateChange downloadState
            , DownloadManagerDelegates.OnDownloadProgressChange downloadProgress)
        {
            DownloadableObject downloadableObject = new DownloadableObject(key
                , typeof(IList<object>)
                , message
                , downloadSuccess
                , downloadFailure
                , downloadState
                , downloadProgress);
                
            if (_downloadableObjects.Contains(downloadableObject))
            {
                Debug.LogWarning("object download already in queue: " + key);
                return;
            }

            _downloadableObjects.Enqueue(downloadableObject);

            TriggerNextDownload();
        }

        /// <summary>
        /// Stores the first size looked up for each key. If the first lookup of "DCWeek3" stores
        /// 2048, then after that key downloads successfully the entry becomes 0. Every later call
        /// then returns 0 without asking the provider.
        /// </summary>
        public async Task<long> GetDownloadSize(string key)
        {
            if (_downloadSizeMap.ContainsKey(key))
            {
                return _downloadSizeMap[key];
            }

            var downloadSize = await _assetProvider.GetDownloadSizeAsync(key);
            _downloadSizeMap.Add(key, downloadSize);
            return downloadSize;
        }
        
        public void RegisterForDownloadProgressChange(DownloadManagerDelegates.OnDownloadProgressChange progressChanged)
        {
            _onProgressChanged += progressChanged;
        }

        public void UnregisterForDownloadProgressChange(DownloadManagerDelegates.OnDownloadProgressChange progressChanged)
        {
            _onProgressChanged -= progressChanged;
        }

        public void RegisterForDownloadStateChange(DownloadManagerDelegates.OnDownloadStateChange stateChange)
        {
            if (stateChange != null)
            {
                _onDownloadStateChange += stateChange;
            }
        }

        public void UnregisterForDownloadStateChange(DownloadManagerDelegates.OnDownloadStateChange stateChange)
        {
            if (stateChange != null)
            {
                _onDownloadStateChange -= stateChange;
            }
        }

        /// <summary>
        /// A download counts as active while the current key is non-null. The comparison with
        /// default uses the key-only == operator.
        /// </summary>
        public bool IsDownloadActive()
        {
            return _currentDownloadableObject != default;
        }

        public float GetCurrentDownloadProgress()
        {
            return _currentDownloadProgress;
        }

        public long GetCurrentDownloadSize()
        {
            // Returns 0 when no download is active.
            if (IsDownloadActive() && _downloadSizeMap.ContainsKey(_currentDownloadableObject.Key))
            {
                return _downloadSizeMap[_currentDownloadableObject.Key];
            }

            return 0;
        }
        
        public DownloadState GetCurrentDownloadState()
        {
            return _currentDownloadState;
        }

        /// <summary>
        /// The guards run in order: no connection, a download already running, an empty queue. The
        /// head is peeked rather than dequeued, so it stays queued while it downloads. That keeps
        /// the duplicate check covering it, and lets a paused failure leave it in place for a
        /// retry. Its own state and progress callbacks join the manager-wide ones, so the Active
        /// state set next reaches them.
        /// </summary>
        private void TriggerNextDownload()
        {
            if (!ConnectionWrapper.IsInternetConnected(false))
            {
                Debug.LogWarning("Internet not connected, returning");
                return;
            }
            
            if (_currentDownloadableObject != default)
            {
                Debug.LogWarning("Download in progress, concurrent downloads not allowed returning");
                return;
            }

            if (_downloadableObjects.Count == 0)
            {
                Debug.LogWarning("Nothing to download, returning");
                return;
            }

            _currentDownloadableObject = _downloadableObjects.Peek();
            
            RegisterForDownloadStateChange(_currentDownloadableObject.OnDownloadStateChanged);
            RegisterForDownloadProgressChange(_currentDownloadableObject.OnDownloadProgressChanged);
            
            CurrentDownloadState = DownloadState.Active;
            
            TriggerDownloadForCurrentDownloadable();
        }

        /// <summary>
        /// This method is async void, so its exceptions do not return to TriggerNextDownload. It
        /// waits 500 ms and records a start counter that names string keys and labels any other key
        /// misc. Then it passes the key, key type and callbacks to the provider.
        /// </summary>
        private async void TriggerDownloadForCurrentDownloadable()
        {
            await Task.Delay(500);
            Track.TrackCounter("content_download", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "download_manager", "start", _currentDownloadableObject.KeyType != typeof(string) ? "misc" : _currentDownloadableObject.Key.ToString(), Core.TrackingUtils.GetCurrentDownloadSizeInMb().ToString(), "", "", "");
            await _assetProvider.DownloadAssetAsync(_currentDownloadableObject.Key, _currentDownloadableObject.KeyType, OnProgressChanged, OnDownloadSuccess, OnDownloadFailure, false);
        }

        private void OnProgressChanged(float progress)
        {
            _currentDownloadProgress = progress;
            _onProgressChanged?.Invoke(_currentDownloadableObject.Key, progress);
        }

        /// <summary>
        /// The order matters. The cached size is zeroed so later size checks skip this key, then
        /// the item's callback runs. Its listeners are removed before the state becomes None, so
        /// they never see None. Only then is the head dequeued and the next item started.
        /// </summary>
        private void OnDownloadSuccess(object key)
        {
            if (_downloadSizeMap.ContainsKey(key))
            {
                _downloadSizeMap[key] = 0;
            }
            Track.TrackCounter("content_download", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(),"download_manager", "success", _currentDownloadableObject.KeyType != typeof(string) ? "misc" : _currentDownloadableObject.Key.ToString(),  Core.TrackingUtils.GetCurrentDownloadSizeInMb().ToString(), "", "", "");

            _currentDownloadableObject.OnDownloadSuccess?.Invoke(key);

            UnregisterForDownloadStateChange(_currentDownloadableObject.OnDownloadStateChanged);
            UnregisterForDownloadProgressChange(_currentDownloadableObject.OnDownloadProgressChanged);

            _currentDownloadableObject = default;
            _currentDownloadProgress = 0;
            CurrentDownloadState = DownloadState.None;
            
            _downloadableObjects.Dequeue();

            TriggerNextDownload();
        }

        /// <summary>
        /// Reads _currentDownloadState before it is overwritten. If connectivity had dropped and
        /// the state was Paused, the item stays at the head and is retried when
        /// OnInternetStatusChange sees the connection return. Otherwise the item is removed.
        /// TriggerNextDownload returns early while offline.
        /// </summary>
        private void OnDownloadFailure(string message)
        {
            Track.TrackCounter("content_download", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "download_manager", "fail", _currentDownloadableObject.KeyType != typeof(string) ? "misc" : _currentDownloadableObject.Key.ToString(),  Core.TrackingUtils.GetCurrentDownloadSizeInMb().ToString(), "", "", "");
            _currentDownloadableObject.OnDownloadFailure?.Invoke(_currentDownloadableObject.Key, message);

            UnregisterForDownloadStateChange(_currentDownloadableObject.OnDownloadStateChanged);
            UnregisterForDownloadProgressChange(_currentDownloadableObject.OnDownloadProgressChanged);

            _currentDownloadableObject = default;
            _currentDownloadProgress = 0;
            
            if (_currentDownloadState != DownloadState.Paused )
            {
                _downloadableObjects.Dequeue();
            }
            
            CurrentDownloadState = DownloadState.None;
            
            TriggerNextDownload();
        }

        /// <summary>
        /// While a download runs, only the state switches between Active and Paused, and the
        /// download itself is not stopped or restarted here. When idle, regaining the connection
        /// starts the queue head.
        /// </summary>
        private void OnInternetStatusChange(bool internetStatus)
        {
            if (IsDownloadActive())
            {
                CurrentDownloadState = internetStatus ? DownloadState.Active : DownloadState.Paused;
            }
            else if (internetStatus)
            {
                TriggerNextDownload();
            }
        }

        public void Dispose()
        {
            ((IDisposable)_assetProvider)?.Dispose();
        }
    }
}
