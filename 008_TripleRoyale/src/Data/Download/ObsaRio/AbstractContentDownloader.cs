/*
 * Base for content downloaders. The constructor takes the DownloadManager from DependencyProvider
 * and registers the subclass's CheckForContentUpdate to run whenever the manager reports a content
 * change. The class also holds four multicast delegates that callers join through
 * RegisterForContentUpdate to hear about all content of this downloader. The virtual On* methods
 * fire these delegates, so overrides must call the base method to keep the broadcast working.
 */
using Data.Download.ObsaRio;
using ObsaRio.DependencyManagement;
using System.Threading.Tasks;

namespace Data.Download.ObsaRio
{
    public abstract class AbstractContentDownloader
    {
        protected readonly DownloadManager _downloadManager;

        private DownloadManagerDelegates.OnDownloadSuccess _onDownloadComplete;
        private DownloadManagerDelegates.OnDownloadFailure _onDownloadFailure;
        private DownloadManagerDelegates.OnDownloadStateChange _onDownloadStateChange;
        private DownloadManagerDelegates.OnDownloadProgressChange _onDownloadProgressChange;
        
        protected abstract void CheckForContentUpdate();
        
        public abstract Task<bool> DoesContentRequireDownload(object key);
        
        protected AbstractContentDownloader()
        {
            _downloadManager = DependencyProvider.GetInstanceAsSingle<DownloadManager>();
            _downloadManager.RegisterForContentChange(CheckForContentUpdate);
        }
        
        /// <summary>
        /// Combines each non-null callback into the matching broadcast, so callers pass only the
        /// kinds they need. The parameters put state change before progress, which differs from the
        /// order in the per-week registration of DailyChallengeContentDownloader.
        /// </summary>
        public void RegisterForContentUpdate(DownloadManagerDelegates.OnDownloadSuccess onSuccess = null
            , DownloadManagerDelegates.OnDownloadFailure onFailure = null
            , DownloadManagerDelegates.OnDownloadStateChange onStateChange = null
            , DownloadManagerDelegates.OnDownloadProgressChange onProgressChange = null)

        {
            if (onSuccess != null)
            {
                _onDownloadComplete += onSuccess;
            }

            if (onFailure != null)
            {
                _onDownloadFailure += onFailure;
            }

            if (onProgressChange != null)
            {
                _onDownloadProgressChange += onProgressChange;
            }

            if (onStateChange != null)
            {
                _onDownloadStateChange += onStateChange;
            }
        }

        /// <summary>
        /// Removes each non-null callback. Removing one that was never added leaves the delegate
        /// unchanged.
        /// </summary>
        public void UnregisterFromContentUpdate(DownloadManagerDelegates.OnDownloadSuccess onSuccess = null
            , DownloadManagerDelegates.OnDownloadFailure onFailure = null
            , DownloadManagerDelegates.OnDownloadStateChange onStateChange = null
            , DownloadManagerDelegates.OnDownloadProgressChange onProgressChange = null)
        {
            if (onSuccess != null)
            {
                _onDownloadComplete -= onSuccess;
            }

            if (onFailure != null)
            {
                _onDownloadFailure -= onFailure;
            }

            if (onProgressChange != null)
            {
                _onDownloadProgressChange -= onProgressChange;
            }

            if (onStateChange != null)
            {
                _onDownloadStateChange -= onStateChange;
            }
        }
        /// <summary>
        /// Uses ?. because the broadcast stays null until someone registers, and becomes null again
        /// after the last listener leaves.
        /// </summary>
        protected virtual void OnDownloadSuccess(object key)
        {
            _onDownloadComplete?.Invoke(key);
        }

        protected virtual void OnDownloadFailure(object key, string message)
        {
            _onDownloadFailure?.Invoke(key, message);
        }
        protected virtual void OnDownloadStateChange(object key, DownloadState downloadState)
        {
            _onDownloadStateChange?.Invoke(key, downloadState);
        }
        protected virtual void OnDownloadProgressChange(object key, float progress)
        {
            _onDownloadProgressChange?.Invoke(key, progress);
        }
    }
}
