/*
 * Starts the Adjust SDK at startup from the serialized inspector settings and app secret parts,
 * keeping this object alive across scene loads.
 */
using com.adjust.sdk;
using UnityEngine;

public class PSAdjust : Adjust
{
    [SerializeField] private long appSecret;
    [SerializeField] private long info1;
    [SerializeField] private long info2;
    [SerializeField] private long info3;
    [SerializeField] private long info4;

    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);

        // With startManually set, the object is still kept across scenes but the SDK is not
        // started here.
        if (startManually)
        {
            return;
        }

        // The third argument is true only when the chosen log level is Suppress.
        AdjustConfig adjustConfig = new AdjustConfig(appToken, environment, logLevel == AdjustLogLevel.Suppress);
        adjustConfig.setLogLevel(logLevel);
        adjustConfig.setSendInBackground(sendInBackground);
        adjustConfig.setEventBufferingEnabled(eventBuffering);
        adjustConfig.setLaunchDeferredDeeplink(launchDeferredDeeplink);
        adjustConfig.setAppSecret(appSecret, info1, info2, info3, info4);
        // Devices reporting country "in" use the "india" URL strategy.
        if (PSUtil.GetCountry().Equals("in"))
        {
            adjustConfig.setUrlStrategy("india");
        }

        Adjust.start(adjustConfig);
    }
}
