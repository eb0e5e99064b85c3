/*
 * Owns the loading screen prefab lifecycle. Initialize captures the parent canvas and preloads the
 * "LoadingScreen" group, so it must finish before ShowLoadingScreenAsync. Only the most recently
 * shown instance is kept, and Hide and ReleaseAsset act on that one. Dispose releases only the
 * preload handle, so the instance has to be released separately through ReleaseAsset.
 */
using System;
using System.Threading.Tasks;
using ObsaRio.AssetManagement;
using UnityEngine;

namespace TripleRoyale.LoadingScreen.BaseClasses
{
    public class LoadingScreenPrefabProvider : IDisposable
    {
        private readonly IAssetProvider _assetProvider;
        private LoadingScreen _loadingScreen;
        private string LOADING_SCREEN = "LoadingScreen";
        private int _releaseHandle;
        private float _progress;
        private Transform _parentCanvas;

        public LoadingScreenPrefabProvider()
        {
            _assetProvider = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
        }

        public async Task Initialize()
        {
            _parentCanvas = PSScreenManager.GetLoadingScreenParent();
            // The handle is kept for Dispose.
            _releaseHandle = await _assetProvider.PreloadAssetsAsync<GameObject>(LOADING_SCREEN);
        }

        public async Task ShowLoadingScreenAsync(string assetID, Action callBack = null)
        {
            // presetLoader is already stored in _loadingScreen by LoadPrefab, so a later Hide
            // reaches this same instance.
            LoadingScreen presetLoader = await LoadPrefab(assetID);
            presetLoader.Initialize(callBack);
        }

        private async Task<LoadingScreen> LoadPrefab(string assetID)
        {
            _loadingScreen = (await _assetProvider.InstantiateAsync(assetID, _parentCanvas)).GetComponent<LoadingScreen>();
            return _loadingScreen;
        }

        public void Hide(Action callBack = null)
        {
            // Does nothing when no screen has been shown or after ReleaseAsset has cleared it.
            if (_loadingScreen != null)
            {
                _loadingScreen.Hide(callBack);
            }
        }
        public void ReleaseAsset()
        {
            // Needs a shown screen, because it reads _loadingScreen.gameObject without a null
            // check.
            _assetProvider.ReleaseInstance(_loadingScreen.gameObject);
            _loadingScreen = null;
        }
        public void Dispose()
        {
            _assetProvider.ReleasePreloadedAssets(_releaseHandle);
        }
    }
}
