/*
 * Callback signatures used across the download classes. Each one receives the key its download was
 * requested with.
 */
namespace Data.Download.ObsaRio
{
    public class DownloadManagerDelegates
    {
        public delegate void OnDownloadSuccess(object key);
        public delegate void OnDownloadFailure(object key, string message);
        public delegate void OnDownloadStateChange(object key, DownloadState state);
        public delegate void OnDownloadProgressChange(object key, float progress);
    }
}
