/*
 * Holds one queued download request: key, key type, message and four callbacks. Identity is the
 * key alone, because Equals, GetHashCode, == and != ignore every other field. Two requests for
 * "DCWeek3" with different callbacks are therefore equal. DownloadManager's duplicate check and
 * its comparisons against default rely on this.
 */
namespace Data.Download.ObsaRio
{
    public struct DownloadableObject
    {
        public readonly object Key;
        public readonly System.Type KeyType;
        public readonly string Message;
        public DownloadManagerDelegates.OnDownloadSuccess OnDownloadSuccess;
        public DownloadManagerDelegates.OnDownloadStateChange OnDownloadStateChanged;
        public DownloadManagerDelegates.OnDownloadProgressChange OnDownloadProgressChanged;
        public DownloadManagerDelegates.OnDownloadFailure OnDownloadFailure;

        public DownloadableObject(object key
            ,System.Type keyType
            ,string message
            ,DownloadManagerDelegates.OnDownloadSuccess downloadSuccess
            ,DownloadManagerDelegates.OnDownloadFailure downloadFailure
            ,DownloadManagerDelegates.OnDownloadStateChange downloadStateChanged
            ,DownloadManagerDelegates.OnDownloadProgressChange downloadProgressChanged)
        {
            Key = key;
            KeyType = keyType;
            Message = message;

            OnDownloadSuccess = downloadSuccess;
            OnDownloadFailure = downloadFailure;
            OnDownloadStateChanged = downloadStateChanged;
            OnDownloadProgressChanged = downloadProgressChanged;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DownloadableObject))
            {
                return false;
            }
            var downloadableObject = (DownloadableObject)obj;
            return Equals(Key, downloadableObject.Key);
        }

        /// <summary>
        /// A null key hashes to 0, which is consistent with two null keys being equal.
        /// </summary>
        public override int GetHashCode()
        {
            if (Key == null)
            {
                return 0;
            }
            return Key.GetHashCode();
        }

        /// <summary>
        /// default has a null key, so x == default is true exactly when x.Key is null. Non-null
        /// keys compare with the key's own Equals, which matches the static object.Equals used in
        /// Equals.
        /// </summary>
        public static bool operator ==(DownloadableObject obj1, DownloadableObject obj2)
        {
            if (obj1.Key == null)
            {
                return obj2.Key == null;
            }
            return obj1.Key.Equals(obj2.Key);
        }

        public static bool operator !=(DownloadableObject obj1, DownloadableObject obj2)
        {
            if (obj1.Key == null)
            {
                return obj2.Key != null;
            }
            return !obj1.Key.Equals(obj2.Key);
        }
    }
}
