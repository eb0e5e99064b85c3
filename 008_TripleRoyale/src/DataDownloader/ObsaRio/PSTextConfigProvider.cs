/*
 * Supplies a text config file as a string or byte[] T, preferring a downloaded copy cached on disk
 * over the built-in addressable asset. PlayerPrefs keep the version and client code of each file's
 * last successful download. CheckForTextConfigUpdate compares these with the remote version and
 * the current client code, and starts FetchTextConfig when either is behind. The download
 * completes through ConnectionWrapper callbacks rather than being awaited, so the current call
 * still returns cached or built-in content, and the new data arrives later through the refresh
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DataDownloader.ObsaRio {
    /// <summary>
    /// T must be string or byte[]: every conversion casts through object to one of these, so any
    /// other T throws InvalidCastException.
    /// </summary>
    public class PSTextConfigProvider<T> where T : IEnumerable {
        public delegate int ClientCodeProvider();

        public delegate void ConfigRefreshCallback(String fileName, T data);

        public delegate int RemoteVersionProvider(String file);

        /// <summary>
        /// Placeholder in the URL template, which FetchTextConfig replaces with the remote version
        /// number.
        /// </summary>
        private const String RuntimeVersionKey = "[RuntimeVersion]";
        /// <summary>
        /// The file name is appended to these prefixes, so each file has its own version entry and
        /// client code entry.
        /// </summary>
        private const String PrefFileKey = "FILE_";
        private const String PrefClientKey = "CLIENT_";
        private readonly IAssetProvider _assetProvider;

        private readonly ClientCodeProvider _clientCodeProvider;
        private readonly ConfigRefreshCallback _configRefreshCallback;
        private readonly HashSet<string> _fileDownloadsInProgress;

        private readonly RemoteVersionProvider _remoteVersionProvider;

        private readonly String _url;

        public PSTextConfigProvider(string url, RemoteVersionProvider versionProvider,
            ClientCodeProvider clientCodeProvider, ConfigRefreshCallback refreshCallback = null) {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            _fileDownloadsInProgress = new HashSet<string>();

            _url = url;
            _remoteVersionProvider = versionProvider;
            _clientCodeProvider = clientCodeProvider;
            _configRefreshCallback = refreshCallback;
        }

        /*
         * Gets the text asset, fetching latest from remote if configured.
         * Will return either the remote file if available, otherwise the built-in file
         */
        public async Task<T> GetTextConfig(String fileName, int baseLocalVersion) {
            // A false result means the client code has moved past the cached copy, so the cache is
            // skipped and the built-in asset is loaded instead.
            if (CheckForTextConfigUpdate(fileName, baseLocalVersion)) {
                var contents = await PSUtil.LoadTextFromFileAsync<T>(fileName);

                //Check for the existence of a remote file
                if (contents != null && !contents.Equals(null)) {
                    return contents;
                }
            }

            if (await _assetProvider.CheckForAsset(fileName)) {
                var loadedFile = await _assetProvider.LoadAssetAsync<TextAsset>(fileName);

                if (loadedFile != null) {
                    // String T gets the asset's text; any other T gets its raw bytes.
                    if (typeof(T) == typeof(string)) {
                        return (T) (object) loadedFile.text;
                    }
                    return (T) (object) loadedFile.bytes;
                }
                Debug.LogError("Failed to load addressable asset at address " + fileName);
            } else {
                Debug.LogError("Asset with address " + fileName + " does not exist!");
            }

            return default;
        }

        /*
         * Fetches the remote text file if a) there is a new version and b) we have an internet connection.
         * Any local files (or PlayerPrefs version info) will be overwritten by remote content.
         */
        public bool CheckForTextConfigUpdate(String fileName, int baseLocalVersion) {
            // Missing entries fall back to the given base version and to the current client code,
            // so a first run sees no client change.
            var localVersion = GetLocalVersionForFile(fileName, baseLocalVersion);
            var clientVersion = _clientCodeProvider();
            var localClientVersion = GetLocalClientCodeForFile(fileName, clientVersion);
            var remoteVersion = _remoteVersionProvider(fileName);

            //Check if we need to fetch new version info
            if (remoteVersion > localVersion || clientVersion > localClientVersion) {
                //Refresh the file as we have newer information
                FetchTextConfig(fileName, remoteVersion);

                // A newer client code returns false even when no download could start, for example
                // when offline.
                if (clientVersion > localClientVersion) return false;
            }

            return true;
        }


        public int GetLocalVersionForFile(String fileName, int baseLocalVersion) {
            return PlayerPrefs.GetInt(PrefFileKey + fileName, baseLocalVersion);
        }

        public int GetLocalClientCodeForFile(String fileName, int baseClientCode) {
            return PlayerPrefs.GetInt(PrefClientKey + fileName, baseClientCode);
        }

        public void FetchTextConfig(String fileName, int remoteVersion) {
            if (!ConnectionWrapper.IsInternetConnected(false)) return;

            if (_fileDownloadsInProgress.Contains(fileName))
                // Skip check if one is already in progress
                return;

            // A zero or negative remote version means there is nothing to fetch. This check comes
            // before the file is marked in progress, so such a call leaves no entry in the set.
            if (remoteVersion <= 0) return;
            // The file is added before the request so that a second call for it returns early at
            // the Contains check; both callbacks remove it.
            _fileDownloadsInProgress.Add(fileName);
            Track.TrackCounter("content_download", Core.TrackingUtils.GetPackId(),
                Core.TrackingUtils.GetPuzzleId(), "download_manager", "start", fileName);
            var url = _url.Replace(RuntimeVersionKey, remoteVersion.ToString());
            ConnectionWrapper.Conn.downloadDataFile(url, fileName, remoteVersion, OnDownloadSuccess,
                OnDownloadFailure);
        }

        private void OnDownloadFailure(String fileName, long responseCode, String errorMessage) {
            _fileDownloadsInProgress.Remove(fileName);
            Track.TrackCounter("content_download", Core.TrackingUtils.GetPackId(),
                Core.TrackingUtils.GetPuzzleId(), "download_manager", "fail", fileName);
            Debug.LogError(
                $"Download failed for {fileName} with response code {responseCode} and error {errorMessage}");
        }

        private void OnDownloadSuccess(String fileName, byte[] data, int versionCode) {
            _fileDownloadsInProgress.Remove(fileName);
            Track.TrackCounter("content_download", Core.TrackingUtils.GetPackId(),
                Core.TrackingUtils.GetPuzzleId(), "download_manager", "success", fileName);

            //Store file
            UpdateLocalVersionForFile(fileName, versionCode);
            UpdateLocalClientCodeForFile(fileName, _clientCodeProvider());

            T cacheData;
            // For string T the bytes are decoded as UTF-8; otherwise the byte array is passed on
            // unchanged.
            if (typeof(T) == typeof(string)) {
                cacheData = (T) (object) Encoding.UTF8.GetString(data);
            }
            else {
                cacheData = (T) (object) data;
            }
            // The write is started without being awaited; the callback below receives cacheData
            // directly and does not wait for it.
            PSUtil.WriteTextToFileAsync<T>(fileName, cacheData);

            //Refresh config
            _configRefreshCallback?.Invoke(fileName, cacheData);
        }

        private void UpdateLocalVersionForFile(String fileName, int versionCode) {
            PlayerPrefs.SetInt(PrefFileKey + fileName, versionCode);
            PlayerPrefs.Save();
        }

        private void UpdateLocalClientCodeForFile(String fileName, int clientCode) {
            PlayerPrefs.SetInt(PrefClientKey + fileName, clientCode);
            PlayerPrefs.Save();
        }
    }
}
