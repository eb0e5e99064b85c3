/*
 * Loads gameplay assets through the shared asset provider. PreloadAssets fetches the gameplay
 * audio clip group and keeps the returned handle, and LoadAsset and UnloadAsset fetch and release
 * single assets through callbacks. Dispose releases every kept handle.
 */
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TripleRoyale.GameBoard
{
    public class GameBoardAssetsManager : IDisposable
    {
        const string GAMEPLAY_AUDIOS = "gameplay_audio";

        IAssetProvider _assetProvider;
        /// <summary>
        /// One handle per completed preload, all released together in Dispose.
        /// </summary>
        readonly List<int> _releaseHandles;
        public GameBoardAssetsManager()
        {
            _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
            _releaseHandles = new();
        }

        public void PreloadAssets(Action onComplete)
        {
            _assetProvider.PreloadAssetsAsync<AudioClip>(GAMEPLAY_AUDIOS, handle =>
            {
                _releaseHandles.Add(handle);
                // onComplete runs only on success; failures go to Debug.LogException instead.
                onComplete.Invoke();
            }, Debug.LogException, null);
        }

        public void LoadAsset<T>(string assetName, Action<T> onComplete) where T : UnityEngine.Object
        {
            _assetProvider.LoadAssetAsync<T>(assetName, (asset) =>
            {
                onComplete?.Invoke(asset);
            }, Debug.LogException);
        }

        public void UnloadAsset(UnityEngine.Object asset)
        {
            _assetProvider.ReleaseAsset(asset);
        }

        public void Dispose()
        {
            foreach (var handle in _releaseHandles)
            {
                _assetProvider.ReleasePreloadedAssets(handle);
            }
            // With the provider dropped, this instance cannot load or release anything afterwards.
            _assetProvider = null;
        }
    }
}
