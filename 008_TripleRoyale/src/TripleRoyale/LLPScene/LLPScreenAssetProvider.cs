/*
 * Loads and hands out Sagamap assets. It preloads the "Sagamap" sprite atlas and prefab groups and
 * keeps their release handles. It serves sprites from the atlas and instantiates node, separator,
 * mascot and trunk prefabs. Initialize must run before any other call because it resolves the
 * asset provider and creates the tracking list. Dispose releases the tracked instances and both
 * preload handles and marks the provider uninitialised.
 */
using System;
using System.Collections.Generic;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using TripleRoyale.Mascot;
using TripleRoyale.Sagamap;
using UnityEngine;
using UnityEngine.U2D;

namespace TripleRoyale.LLPScene
{
  public class LLPScreenAssetProvider : IDisposable
  {
    private const string SPRITE_ATLAS_SAGAMAP = "Sagamap";
    
    private IAssetProvider _assetProvider;
    private int _releaseHandleSpriteAtlas;
    private int _releaseHandlePrefab;
    private SpriteAtlas _sagamapSpriteAtlas;
    private bool _initialized = false;
    
    /// <summary>
    /// Only the mascot and trunk instances are added here. Instances from GetNodeGiftBox and
    /// GetPrefabObject are not in this list, so Dispose does not release them.
    /// </summary>
    private List<GameObject> _loadedAssets;

    public void Initialize()
    {
      _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();
      _loadedAssets = new List<GameObject>();
    }

     public void PreloadSagMapAssets(Action callBack)
     {
       // The callback fires after the atlas group preload completes and the atlas asset has been
       // loaded. The prefab preload below finishes on its own and only records its handle.
       _assetProvider.PreloadAssetsAsync<SpriteAtlas>(SPRITE_ATLAS_SAGAMAP, (i) =>
       {
         _releaseHandleSpriteAtlas = i;
         _sagamapSpriteAtlas = _assetProvider.LoadAsset<SpriteAtlas>("sa_SagamapSpriteAtlas");
         callBack?.Invoke();
       }, Debug.LogException);
       _assetProvider.PreloadAssetsAsync<GameObject>(SPRITE_ATLAS_SAGAMAP, (i =>{_releaseHandlePrefab = i;}),(Debug.LogException)); 
        // Set right after both requests are issued, not inside their completion handlers.
        _initialized = true;
     }

    public Sprite GetSprite(string assetId)
    {
      if (_initialized)
      {
        return _sagamapSpriteAtlas.GetSprite(assetId);
      }
      Debug.LogError("Calling get sprite when SagamapAssetProvider is not initialized/disposed"); 
      // Instead of throwing, returns a placeholder sprite on a blank 64x64 texture with a
      // zero-size Rect.
      return Sprite.Create(new Texture2D(64, 64), default(Rect), new Vector2(0f, 0f));
    }

    public async System.Threading.Tasks.Task<SagamapNodeGiftBoxHandler> GetNodeGiftBox(string assetId, Transform parent)
    {
     var instantiatedPrefab =  await _assetProvider.InstantiateAsync(assetId, parent);
     return instantiatedPrefab.GetComponent<SagamapNodeGiftBoxHandler>();
    }

    public async System.Threading.Tasks.Task<SagamapCloudSeparatorViewHandler> GetPrefabObject(string assetId, Transform parent)
    {
      var instantiatedPrefab =  await _assetProvider.InstantiateAsync(assetId, parent);
      return instantiatedPrefab.GetComponent<SagamapCloudSeparatorViewHandler>();
    }

    //need to release these from the stack since they are scene assets.
    public async void InstantiateMascot(Transform parent, Action<MascotManager> callback)
    {
      var instantiatedPrefab = await _assetProvider.InstantiateAsync("pf_Hamster", parent);
      _loadedAssets.Add(instantiatedPrefab);

      MascotManager mascot = instantiatedPrefab.GetComponent<MascotManager>();
      callback?.Invoke(mascot);
    }

    public async void InstantiateTrunk(Transform parent, Action callback)
    {
      var instantiatedPrefab = await _assetProvider.InstantiateAsync("pf_Trunk", parent);
      _loadedAssets.Add(instantiatedPrefab);
      // The callback gets no argument, so callers must find the trunk under the parent themselves.
      callback?.Invoke();
    }


    public void ReleaseAssetInstance(GameObject asset)
    {
      _assetProvider.ReleaseInstance(asset);
    }

    /// <summary>
    /// Each preload handle is released once here. Calling Dispose again would pass the same handles
    /// a second time.
    /// </summary>
    public void Dispose()
    {
      ReleaseAssets();
      _assetProvider.ReleasePreloadedAssets(_releaseHandleSpriteAtlas);
      _assetProvider.ReleasePreloadedAssets(_releaseHandlePrefab);
      _initialized = false;
    }

    private void ReleaseAssets()
    {
      foreach (var loadedAsset in _loadedAssets)
      {
        _assetProvider.ReleaseAsset(loadedAsset);
      }
    }
  }
}
