/*
 * Keeps the global theme state: the current WELRERENTheme, a shared list of refresh callbacks
 * registered by themed components, and a cache of TextMeshPro font assets keyed by asset name.
 * Components register in Awake and are called once immediately; InvokeThemedActions runs every
 * registered callback, and OnDestroy prunes callbacks whose Unity object is gone. Font lookups
 * turn a text type into the current theme's asset name and resolve it through the cache.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class WELRERENThemeEngine : MonoBehaviour
{
    public static List<System.Action> themedActions = new();
    public static WELREREN.WELRERENTheme currentTheme;

    public static TMP_FontAsset FontFace1;
    public static TMP_FontAsset FontFace2;
    public static Dictionary<string, TMP_FontAsset> FontCache = new Dictionary<string, TMP_FontAsset>();

    public const string REMOVE_THIS_BEFORE_RELEASE = "tobedeleted";
    /// <summary>
    /// Returns the cached asset when the name is present and the entry is not a destroyed Unity
    /// object; otherwise it logs an error and returns null. A null name makes ContainsKey throw
    /// ArgumentNullException.
    /// </summary>
    static TMP_FontAsset GetFontAsset(string fontFileName)
    {
        if (FontCache.ContainsKey(fontFileName) && FontCache[fontFileName] != null)
            return FontCache[fontFileName];
        
        TMP_FontAsset returnFont = null;
        if (returnFont != null)
        {
            FontCache[fontFileName] = returnFont;
            return returnFont;
        }
        Debug.LogError(fontFileName + " not found in bundle atlasbundlew");

        return null;
    }

    private void InvokeThemedActions()
    {
        if (themedActions != null)
        {
            // A callback that adds or removes a registration during this loop changes the list
            // mid-enumeration, which makes List throw InvalidOperationException.
            foreach (System.Action action in themedActions)
            {
                action?.Invoke();
            }
        }
    }

    public static void AddElementToThemeEngine(System.Action themedAction)
    {
        // If the list is null, registration is silently ignored, but the callback still runs
        // once below.
        themedActions?.Add(themedAction);
        themedAction?.Invoke();
    }

    /// <summary>
    /// Delegates compare by target and method, so a fresh OnThemedSetup delegate from the same
    /// instance matches the stored one; only one copy is removed per call.
    /// </summary>
    public static void RemoveElementFromThemeEngine(System.Action themedAction)
    {
        if (themedActions != null && themedActions.Contains(themedAction))
            themedActions.Remove(themedAction);
    }

    /// <summary>
    /// Drops callbacks whose owning Unity object has been destroyed; the shared list itself stays
    /// available for later registrations and refreshes.
    /// </summary>
    private void OnDestroy()
    {
        themedActions?.RemoveAll(a => a == null || (a.Target is UnityEngine.Object o && o == null));
    }

    /// <summary>
    /// Needs currentTheme set, since each case dereferences it; a text type not listed returns
    /// null.
    /// </summary>
    public static TMP_FontAsset GetFontAssetForTextType(WELREREN.WELRERENTextType textType)
    {
        switch (textType)
        {
            case WELREREN.WELRERENTextType.Body1:
                return GetFontAsset(currentTheme.Body1FontAssetName);
            case WELREREN.WELRERENTextType.Body2:
                return GetFontAsset(currentTheme.Body2FontAssetName);
            case WELREREN.WELRERENTextType.Button:
                return GetFontAsset(currentTheme.ButtonFontAssetName);
            case WELREREN.WELRERENTextType.Caption:
                return GetFontAsset(currentTheme.CaptionFontAssetName);
            case WELREREN.WELRERENTextType.H1:
                return GetFontAsset(currentTheme.H1FontAssetName);
            case WELREREN.WELRERENTextType.H2:
                return GetFontAsset(currentTheme.H2FontAssetName);
            case WELREREN.WELRERENTextType.H3:
                return GetFontAsset(currentTheme.H3FontAssetName);
            case WELREREN.WELRERENTextType.H4:
                return GetFontAsset(currentTheme.H4FontAssetName);
            case WELREREN.WELRERENTextType.H5:
                return GetFontAsset(currentTheme.H5FontAssetName);
            case WELREREN.WELRERENTextType.H6:
                return GetFontAsset(currentTheme.H6FontAssetName);
            case WELREREN.WELRERENTextType.Overline:
                return GetFontAsset(currentTheme.OverlineFontAssetName);
            case WELREREN.WELRERENTextType.Subtitle1:
                return GetFontAsset(currentTheme.Subtitle1FontAssetName);
            case WELREREN.WELRERENTextType.Subtitle2:
                return GetFontAsset(currentTheme.Subtitle2FontAssetName);
        }

        return null;
    }
}
