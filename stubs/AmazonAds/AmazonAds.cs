// Stand-in for the Amazon Publisher Services (APS) Unity plugin: initialising does nothing, the SDK never reports itself initialised, and a bid request never gets an answer.
using System;

namespace AmazonAds
{
    public static class Amazon
    {
        public enum MRAIDPolicy
        {
            CUSTOM
        }

        public static void Initialize(string appKey)
        {
        }

        /// <summary>Always false: the stand-in is never initialised, so callers that check it request no bids.</summary>
        public static bool IsInitialized()
        {
            return false;
        }

        public static void SetMRAIDSupportedVersions(string[] versions)
        {
        }

        public static void SetMRAIDPolicy(MRAIDPolicy policy)
        {
        }

        public static void SetAdNetworkInfo(AdNetworkInfo adNetworkInfo)
        {
        }

        public static void EnableTesting(bool flag)
        {
        }

        public static void EnableLogging(bool flag)
        {
        }
    }

    public enum DTBAdNetwork
    {
        IRON_SOURCE
    }

    public class AdNetworkInfo
    {
        public AdNetworkInfo(DTBAdNetwork adNetwork)
        {
        }
    }

    public class AdResponse
    {
    }

    public class AdError
    {
    }

    /// <summary>A bid request: LoadAd does nothing, so neither onSuccess nor onFailedWithError is ever raised.</summary>
    public abstract class APSAdRequest
    {
        public event Action<AdResponse> onSuccess;
        public event Action<AdError> onFailedWithError;

        public void LoadAd()
        {
        }
    }

    public class APSBannerAdRequest : APSAdRequest
    {
        public APSBannerAdRequest(int width, int height, string slotUUID)
        {
        }
    }

    public class APSVideoAdRequest : APSAdRequest
    {
        public APSVideoAdRequest(int width, int height, string slotUUID)
        {
        }
    }

    public static class APSMediationUtils
    {
        public const string APS_IRON_SOURCE_NETWORK_KEY = "APS";

        /// <summary>No bid ever arrives in the stand-in, so there is no network data: empty.</summary>
        public static string GetBannerNetworkData(string slotUUID, AdResponse adResponse)
        {
            return string.Empty;
        }

        /// <summary>No bid ever arrives in the stand-in, so there is no network data: empty.</summary>
        public static string GetInterstitialNetworkData(string slotUUID, AdResponse adResponse)
        {
            return string.Empty;
        }
    }
}
