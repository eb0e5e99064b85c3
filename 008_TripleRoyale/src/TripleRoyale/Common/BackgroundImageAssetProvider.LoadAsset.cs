using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TripleRoyale.Common
{
    public partial class BackgroundImageAssetProvider
    {
        /// <summary>
        /// Loads an asset by name through the bound IAssetProvider and hands it to onLoaded. Each
        /// name is loaded once and kept in _backgroundsLoaded until Dispose releases it; a later
        /// request for the same name gets the kept asset at once. A failed load, or one finishing
        /// after Dispose, does not call onLoaded; the failure is logged.
        /// </summary>
        public void LoadAsset<T>(string name, Action<T> onLoaded) where T : Object
        {
            if (_backgroundsLoaded.TryGetValue(name, out var loadedAsset) && loadedAsset is T cachedAsset)
            {
                onLoaded?.Invoke(cachedAsset);
                return;
            }

            var assetProvider = _assetProvider;
            assetProvider.LoadAssetAsync<T>(
                name,
                asset =>
                {
                    // Disposed while loading: nothing will release it later, so it goes back now.
                    if (_assetProvider == null)
                    {
                        assetProvider.ReleaseAsset(asset);
                        return;
                    }

                    // Two requests for one name can both be in flight; the first result is kept
                    // and the duplicate released, so only one handle is held per name.
                    if (_backgroundsLoaded.TryGetValue(name, out var keptAsset) && keptAsset is T keptOfType)
                    {
                        assetProvider.ReleaseAsset(asset);
                        asset = keptOfType;
                    }
                    else
                    {
                        _backgroundsLoaded[name] = asset;
                    }

                    onLoaded?.Invoke(asset);
                },
                exception => Debug.LogError($"[BackgroundImageAssetProvider] Failed to load {name}: {exception}"));
        }
    }
}
