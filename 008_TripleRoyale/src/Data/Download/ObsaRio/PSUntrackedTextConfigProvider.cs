/*
 * Returns a config file as a string or byte array. It first reads a locally saved copy, and if
 * none exists it loads a cloud asset of the same name. Otherwise it returns the default value,
 * which is null for strings and byte arrays. When remote fetching is enabled, each call also
 * starts a background download. The download's result never reaches the current call: it is saved
 * under the same file name and passed to the refresh callback. _fileDownloadsInProgress allows one
 * download per file name at a time, and an entry is removed on both success and failure.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using common_infra.Unity.lib;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace Data.Download.ObsaRio
{
    public class PSUntrackedTextConfigProvider<T> where T : IEnumerable
    {
        public delegate void ConfigRefreshCallback(string fileName, T data);

        private readonly ConfigRefreshCallback _configRefreshCallback;
        private readonly string _url;
        
        private readonly HashSet<string> _fileDownloadsInProgress;
        private readonly IAssetProvider _assetProvider;

        private readonly bool _saveFileToInternalStorage;
        private readonly bool _fetchFromRemote;

        public PSUntrackedTextConfigProvider(string url, bool fetchFromRemote = true,
            bool saveFileToInternalStorage = true, ConfigRefreshCallback refreshCallback = null)
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            _fileDownloadsInProgress = new HashSet<string>();
            _saveFileToInternalStorage = saveFileToInternalStorage;
            _fetchFromRemote = fetchFromRemote;
            _url = url;
            _configRefreshCallback = refreshCallback;
        }

        public async Task<T> GetTextConfig(string fileName)
        {
            if (_fetchFromRemote)
            {
                // This is not awaited, so this call returns whatever was stored before the
                // download finishes.
                FetchTextConfig(fileName);
            }
            
            var textData = await PSUtil.LoadTextFromFileAsync<T>(fileName);
            
            // A null local result falls through to the asset lookup.
            if (textData != null && !textData.Equals(null))
            {
                return textData;
            }

            var isCloudFile = await _assetProvider.CheckForAsset(fileName);
                            
            if (isCloudFile)
            {
                var textAsset = await _assetProvider.LoadAssetAsync<TextAsset>(fileName) as TextAsset;
        
                if (textAsset != null)
                {
                    // Any T other than string receives the raw bytes, so a T that is neither
                    // string nor byte[] throws InvalidCastException.
                    if (typeof(T) == typeof(string))
                    {
                        return  (T)(object)textAsset.text;
                    }

                    return (T)(object)textAsset.bytes;
                }
            }

            return default(T);
        }

        private void FetchTextConfig(string fileName)
        {
            // With no connection, no download is attempted and no tracking event is sent.
            if (!ConnectionWrapper.IsInternetConnected()) return;
            // A file already downloading is skipped, so repeated calls do not start a second
            // download.
            if (_fileDownloadsInProgress.Contains(fileName)) return;

            _fileDownloadsInProgress.Add(fileName);
            Track.TrackCounter("content_download", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "download_manager", "start", fileName);
            ConnectionWrapper.Conn.downloadDataFile(_url,  fileName, 1, OnDownloadSuccess, OnDownloadFailure);
        }

        private void OnDownloadFailure(string fileName, long responseCode, string errorMessage)
        {
            // Removing the name allows a later call to try the download again.
            _fileDownloadsInProgress.Remove(fileName);
            Track.TrackCounter("content_download", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "download_manager", "fail", fileName);
            Debug.LogError($"Download failed for {fileName} with response code {responseCode} and error {errorMessage}");
        }

        private void OnDownloadSuccess(string fileName, byte[] data, int versionCode)
        {
            _fileDownloadsInProgress.Remove(fileName);
            Track.TrackCounter("content_download", Core.TrackingUtils.GetPackId(), Core.TrackingUtils.GetPuzzleId(), "download_manager", "success", fileName);
            
            T textConfig;
            
            if (typeof(T) == typeof(string))
            {
                textConfig =  (T)(object)Encoding.UTF8.GetString(data);
            }
            else
            {
                textConfig = (T)(object)data;
            }

            if (_saveFileToInternalStorage)
            {
                // Stored under the same file name that GetTextConfig reads first, so later calls
                // return this copy.
                PSUtil.WriteTextToFileAsync(fileName, textConfig);
            }

            if (_configRefreshCallback != null)
            {
                _configRefreshCallback(fileName, textConfig);
            }
        }
    }
}
