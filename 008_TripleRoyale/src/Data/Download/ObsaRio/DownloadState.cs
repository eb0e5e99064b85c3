/*
 * Marks whether a download is active, paused or in neither state.
 */
namespace Data.Download.ObsaRio
{
    public enum DownloadState
    {
        Active,
        Paused,
        None
    }
}
