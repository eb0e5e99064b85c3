using UnityEngine;

namespace Ads.AdmonAds.Mediation
{
    /// <summary>
    /// Per-platform ad network settings edited in the inspector; AdsController hands the
    /// IronSource config to the mediation SDK at start-up.
    /// </summary>
    [CreateAssetMenu(fileName = "AdNetworkConfigScriptableObject", menuName = "ScriptableObjects/AdNetworkConfigScriptableObject", order = 0)]
    public class AdNetworkConfigScriptableObject : ScriptableObject
    {
        [SerializeField] private IronSourceMediationConfig ironSourceMediationConfig;

        public IronSourceMediationConfig IronSourceMediationConfig => ironSourceMediationConfig;
    }
}
