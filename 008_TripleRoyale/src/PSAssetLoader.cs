/*
 * Declares an abstract Unity component that lists the kinds of loadable asset, with a static
 * lookup that takes an asset kind and a name.
 */
using UnityEngine;

public abstract class PSAssetLoader : MonoBehaviour
{
    public enum AssetTypes
    {
        ASSET_TYPE_ATLAS,
        ASSET_TYPE_SPRITE,
        ASSET_TYPE_GAMEOBJECT,
        ASSET_TYPE_SCRIPTABLEOBJECT,
        ASSET_TYPE_FONT
    }

    public static Object LoadAsset(AssetTypes assetType, string assetName)
    {
        return null;
    }
}
