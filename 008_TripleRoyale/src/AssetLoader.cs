/*
 * Loads asset bundles from the streaming assets folder and pulls named assets out of them. Sprites
 * are loaded with an explicit type and every other asset type as a generic object.
 */
using System.Runtime;
using UnityEngine;

using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using System.IO;

public class AssetLoader:PSAssetLoader
{
    public static new void Init() {   
    }


    public static Object LoadAssetInternal(Object obj, PSAssetLoader.AssetTypes assetType, string assetName, AssetBundle assetBundle)
    {
        switch (assetType)
        {
            // Sprites need the typed overload; every other type loads as a plain Object, and the
            // incoming obj argument is always overwritten.
            case AssetTypes.ASSET_TYPE_SPRITE:
                obj = assetBundle.LoadAsset<Sprite>(assetName);
                break;
            default:
                obj = assetBundle.LoadAsset(assetName);
                break;
        }
        return obj;
    }


    public static AssetBundle LoadAssetBundle(string assetBundleName) 
    {
        // The bundle name is treated as a path relative to Application.streamingAssetsPath.
        AssetBundle assetBundle = AssetBundle.LoadFromFile(System.IO.Path.Combine(Application.streamingAssetsPath, assetBundleName));
        Debug.Log("Loading Asset Bundle on Demand is: " + assetBundleName);
        return assetBundle;
    }
}
