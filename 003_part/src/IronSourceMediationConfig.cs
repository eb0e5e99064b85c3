/*
 * Serializable settings holding the ironSource app key plus Amazon app key and slot IDs.
 */
using System;

[Serializable]
public class IronSourceMediationConfig : BaseMediationConfig
{
    public string appKey;
    public string amazonAppKey;
    public string amazonBannerMobileSlotId;
    public string amazonBannerTabletSlotId;
    public string amazonVideoInterstitialSlotId;
}
