/// <summary>
/// Plain data holder for mediation provider, package and ad switches.
/// </summary>
public class BaseMediationConfig
{
    public bool TestFlag;
    public string PackageName;
    public MediationName MediationProvider;
    public bool BannerAdsOn;
    public bool IsBannerOnTop;
    public bool FullScreenAdsOn;
}
