// Stand-in for the Adjust Unity SDK (com.adjust.sdk): attribution is not rebuilt; calls are only logged.
// Uses the SDK enums the game tree already carries (008/src/com/adjust), so it compiles with the game.
using UnityEngine;

namespace com.adjust.sdk
{
    /// <summary>The SDK's scene component; PSAdjust derives from it and reads these inspector fields.</summary>
    public class Adjust : MonoBehaviour
    {
        public string appToken;
        public AdjustEnvironment environment;
        public AdjustLogLevel logLevel;
        /// <summary>
        /// No Awake reads these fields in this stub, so the component never starts anything on its
        /// own. The SDK's component starts itself from these fields in Awake unless startManually
        /// is set.
        /// </summary>
        public bool startManually;
        public bool eventBuffering;
        public bool sendInBackground;
        public bool launchDeferredDeeplink;

        public static void start(AdjustConfig adjustConfig)
        {
            Debug.Log("Adjust.start (stand-in, nothing is sent): " + (adjustConfig == null ? "no config" : adjustConfig.Describe()));
        }

        /// <summary>No Adjust device id exists here.</summary>
        public static string getAdid()
        {
            return null;
        }
    }

    public class AdjustConfig
    {
        private readonly string _appToken;
        private readonly AdjustEnvironment _environment;
        private readonly bool _allowSuppressLogLevel;
        private AdjustLogLevel? _logLevel;
        private bool _sendInBackground;
        private bool _eventBufferingEnabled;
        private bool _launchDeferredDeeplink;
        private bool _appSecretSet;
        private string _urlStrategy;

        public AdjustConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel)
        {
            _appToken = appToken;
            _environment = environment;
            _allowSuppressLogLevel = allowSuppressLogLevel;
        }

        public void setLogLevel(AdjustLogLevel logLevel)
        {
            _logLevel = logLevel;
        }

        public void setSendInBackground(bool sendInBackground)
        {
            _sendInBackground = sendInBackground;
        }

        public void setEventBufferingEnabled(bool eventBufferingEnabled)
        {
            _eventBufferingEnabled = eventBufferingEnabled;
        }

        public void setLaunchDeferredDeeplink(bool launchDeferredDeeplink)
        {
            _launchDeferredDeeplink = launchDeferredDeeplink;
        }

        /// <summary>The secret is only noted as set; it is never written to the log.</summary>
        public void setAppSecret(long secretId, long info1, long info2, long info3, long info4)
        {
            _appSecretSet = true;
        }

        public void setUrlStrategy(string urlStrategy)
        {
            _urlStrategy = urlStrategy;
        }

        internal string Describe()
        {
            return "appToken=" + _appToken + ", environment=" + _environment + ", allowSuppressLogLevel=" + _allowSuppressLogLevel
                + ", logLevel=" + (_logLevel?.ToString() ?? "default") + ", sendInBackground=" + _sendInBackground
                + ", eventBuffering=" + _eventBufferingEnabled + ", launchDeferredDeeplink=" + _launchDeferredDeeplink
                + ", appSecretSet=" + _appSecretSet + ", urlStrategy=" + (_urlStrategy ?? "default");
        }
    }

    public class AdjustEvent
    {
        private readonly string _eventToken;
        private double? _revenue;
        private string _currency;

        public AdjustEvent(string eventToken)
        {
            _eventToken = eventToken;
        }

        public void setRevenue(double amount, string currency)
        {
            _revenue = amount;
            _currency = currency;
            // The stub logs as soon as the revenue is set. The SDK's setRevenue only stores the
            // amount and currency until the event is tracked.
            Debug.Log("AdjustEvent " + _eventToken + ": revenue " + amount + " " + currency);
        }
    }
}
