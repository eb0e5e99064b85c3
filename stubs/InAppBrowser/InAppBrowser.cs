// Stand-in for the InAppBrowser plugin: no browser here; the address is only logged, like Application.OpenURL.
using UnityEngine;

public static class InAppBrowser
{
    public static void OpenURL(string url)
    {
        Debug.Log("InAppBrowser.OpenURL " + url);
    }
}
