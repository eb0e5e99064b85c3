using UnityEngine;
using UnityEngine.Purchasing;

namespace AdjustPurchase.Unity
{
    public enum ADJPEnvironment
    {
        Sandbox,
        Production
    }

    /// <summary>
    /// Log Level that the SDK writes out.
    /// </summary>
    public enum ADJPLogLevel
    {
        /// <summary>
        /// Starts at 1, so Verbose through Assert run 1 to 6 and 0 names no level.
        /// </summary>
        Verbose = 1,
        Debug,
        Info,
        Warn,
        Error,
        Assert
    }
}
