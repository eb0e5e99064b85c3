/*
 * Names the screen changes at which an interstitial ad may be shown.
 */
using UnityEngine;

namespace Ads.AdmonAds.InterstitialAds
{
    public enum InterstitialAdsTransition
    {
        LevelWin,
        LevelFail,
        Home,
        Replay
    }
}
